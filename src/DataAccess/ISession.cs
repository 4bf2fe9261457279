namespace Obtanix.DataAccess
{
    /// <summary>
    /// A connection to a device.
    /// </summary>
    public interface ISession
    {
        bool IsConnected { get; }
    }
}
