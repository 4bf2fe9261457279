/*
 * An array setting seen by a conversion, with elements reached by unsigned index or by
 * enumeration.
 */
using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    public interface IArraySetting1
    {
        IBasicSetting1 this[uint i] { get; }
        IEnumerator<IBasicSetting1> GetEnumerator();
    }
}
