/*
 * Gives field-by-field access to a source logic-manager setting, turning a field name into a
 * read-only field view.
 */
using System;

using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class SourceLogicManagerSetting1 : IStructureSetting1
    {
        private readonly LogicManagerParameter _setting;

        public SourceLogicManagerSetting1(LogicManagerParameter setting)
        {
            _setting = setting;
        } // end SourceLogicManagerSetting1().

        public IBasicSetting1 Field(string name)
        {
            LogicFieldEnumerator value;

            // Parsing is case-sensitive; a name that does not parse as a LogicFieldEnumerator
            // throws.
            if(!Enum.TryParse(name, false, out value)) throw new InvalidOperationException(String.Format("Invalid logic field {0} !!!", name));
            
            // The enum's numeric value is used as the field index.
            return new SourceLogicManagerFieldSetting1(_setting, (uint)value);
        } // end Field().
    } // end class SourceLogicManagerSetting1
} // end namespace Obtanix.Settings
