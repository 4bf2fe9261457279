/*
 * A version 2 conversion plug-in: the members of version 1, but Convert receives ISettingsAccess2.
 */
namespace Obtanix.SettingsConversion
{
    public interface ISettingsConversionLibrary2
    {
        string Specification { get; }
        bool CanConvertFrom(string sourceSpecification);
        void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages userMessages);
    }
}
