/*
 * Builds an IUpdateGroup for a device session at a given priority.
 */
namespace Obtanix.DataAccess
{
    public interface IApplicationProtocolFactory
    {
        IUpdateGroup CreateUpdateGroup(ISession session, int priority);
    }
}
