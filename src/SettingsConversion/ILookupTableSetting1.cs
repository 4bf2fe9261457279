/*
 * A lookup table setting, giving its output array and its index arrays by name.
 */
namespace Obtanix.SettingsConversion
{
    public interface ILookupTableSetting1
    {
        IArraySetting1 OutputArray();
        IArraySetting1 IndexArray(string name);
    }
}
