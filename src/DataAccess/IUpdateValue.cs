namespace Obtanix.DataAccess
{
    /// <summary>
    /// Asks for a fresh value; ValueUpdated follows when it is there.
    /// </summary>
    public interface IUpdateValue
    {
        void UpdateValue();
        void UpdateValue(int priority);
    }
}
