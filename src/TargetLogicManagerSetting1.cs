/*
 * Gives field-by-field access to a target logic-manager setting, turning a field name into a
 * writable field view.
 */
using System;

using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class TargetLogicManagerSetting1 : IStructureSetting1
    {
        private readonly LogicManagerParameter _setting;

        public TargetLogicManagerSetting1(LogicManagerParameter setting)
        {
            _setting = setting;
        } // end TargetLogicManagerSetting1().

        public IBasicSetting1 Field(string name)
        {
            LogicFieldEnumerator value;

            // Parsing is case-sensitive; a name that does not parse as a LogicFieldEnumerator
            // throws.
            if(!Enum.TryParse(name, false, out value)) throw new InvalidOperationException(String.Format("Invalid logic field {0} !!!", name));

            // The enum's numeric value is used as the field index.
            return new TargetLogicManagerFieldSetting1(_setting, (uint)value);
        } // end Field().
    } // end class TargetLogicManagerSetting1
} // end namespace Obtanix.Settings
