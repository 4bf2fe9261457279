namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Collects what a conversion has to tell the user.
    /// </summary>
    public interface IUserMessages
    {
        void AddError(string error);
        void AddWarning(string warning);
        void AddInformation(string information);
    }
}
