namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// A conversion plug-in (version 1): converts settings of other specifications to its own.
    /// </summary>
    public interface ISettingsConversionLibrary1
    {
        string Specification { get; }
        bool CanConvertFrom(string sourceSpecification);
        void Convert(string sourceSpecification, ISettingsAccess1 settings, IUserMessages userMessages);
    }
}
