/*
 * Result types for operations that report success or an error message, with ReadOperationResult
 * adding the value read.
 */
namespace DeviceCommunication.Exceptions
{
    public class SimpleOperationResult
    {
        public bool IsOperationSuccessful { get; set; }

        public string ErrorMessage { get; set; }
    }

    public class ReadOperationResult : SimpleOperationResult
    {
        public string DeviceValue { get; set; }
    }
}
