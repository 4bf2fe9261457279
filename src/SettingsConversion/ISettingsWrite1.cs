/*
 * Typed setters for the target settings, one SetValue overload per value type. The getters in
 * ISettingsAccess1 mirror these setters.
 */
namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Writes typed values into the target settings (version 1 plug-ins).
    /// </summary>
    public interface ISettingsWrite1
    {
        void SetValue(string settingName, bool value);
        void SetValue(string settingName, short value);
        void SetValue(string settingName, int value);
        void SetValue(string settingName, byte value);
        void SetValue(string settingName, ushort value);
        void SetValue(string settingName, uint value);
        void SetValue(string settingName, float value);
        void SetValue(string settingName, decimal value);
        /// <summary>
        /// String and enumerated values both take a string, so they need separate names: two
        /// SetValue(string, string) overloads could not coexist.
        /// </summary>
        void SetStringValue(string settingName, string value);
        void SetEnumeratedValue(string settingName, string value);
    }
}
