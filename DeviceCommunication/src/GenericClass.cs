namespace DeviceCommunication
{
    /// <summary>
    /// Holds a T that may not exist yet; used as a T it gives that value, null while none was set.
    /// </summary>
    public class GenericClass<T> where T : class
    {
        public T Value { get; set; }

        public static implicit operator T(GenericClass<T> holder)
        {
            return holder?.Value;
        }
    }
}
