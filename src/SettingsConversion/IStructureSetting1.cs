/*
 * A structure setting in a conversion, whose fields are looked up by name.
 */
namespace Obtanix.SettingsConversion
{
    public interface IStructureSetting1
    {
        IBasicSetting1 Field(string name);
    }
}
