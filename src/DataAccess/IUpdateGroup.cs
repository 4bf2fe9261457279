namespace Obtanix.DataAccess
{
    /// <summary>
    /// A set of basic parameters whose values are read from the device together.
    /// </summary>
    public interface IUpdateGroup
    {
        void Clear();
        void Add(IBasicParameter parameter, object requester);
        void UpdateValues();
    }
}
