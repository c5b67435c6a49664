// Stand-in for the SimpleTCP library (SimpleTCP.SimpleTcpClient), which no registry serves here: the callers only declare an unused field of this type, so it has no members.
namespace SimpleTCP
{
    /// <summary>
    /// Empty placeholder for the SimpleTCP client class.
    /// </summary>
    public class SimpleTcpClient
    {
    }
}
