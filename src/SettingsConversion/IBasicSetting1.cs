/*
 * A single setting value in a conversion, read and written as an IConvertible.
 */
using System;

namespace Obtanix.SettingsConversion
{
    public interface IBasicSetting1
    {
        IConvertible Value { get; set; }
    }
}
