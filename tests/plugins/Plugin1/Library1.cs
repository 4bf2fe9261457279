using Obtanix.SettingsConversion;

/// <summary>
/// A version-1 conversion plug-in for the tests: reads typed values of the original and the
/// target settings and writes new ones into the target.
/// </summary>
public class Library1 : ISettingsConversionLibrary1
{
    public string Specification { get { return "PUMP/1"; } }

    public bool CanConvertFrom(string sourceSpecification)
    {
        return true;
    }

    public void Convert(string sourceSpecification, ISettingsAccess1 settings, IUserMessages userMessages)
    {
        settings.SetValue("Speed", settings.GetOriginalInt32Value("Speed") + settings.GetTargetInt32Value("Speed"));
        settings.SetValue("Gain", settings.GetOriginalFloat32Value("Gain") * 2);
        settings.SetValue("Enabled", !settings.GetTargetBooleanValue("Enabled"));
        settings.SetStringValue("Label", settings.GetOriginalStringValue("Label") + "-1");
        settings.SetEnumeratedValue("Mode", settings.GetTargetEnumeratedValue("Mode") == "Auto" ? "Manual" : "Off");
    }
}
