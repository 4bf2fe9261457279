/*
 * Writable view of one field of a logic-manager setting in the target file, selected by numeric
 * index into its LogicManagerValue.
 */
using System;

using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class TargetLogicManagerFieldSetting1 : IBasicSetting1
    {
        private readonly ILogicManagerParameter _setting;
        private readonly uint _fieldIndex;

        public TargetLogicManagerFieldSetting1(ILogicManagerParameter setting, uint fieldIndex)
        {
            _setting = setting;
            _fieldIndex = fieldIndex;
        } // end TargetLogicManagerFieldSetting1().

        public IConvertible Value
        {
            get
            {
                // Reads the setting's current value on each access.
                return ((LogicManagerValue)_setting.Value)[_fieldIndex];
            } // end get
            set
            {
                // A new LogicManagerValue is built from the current value, the descriptor, the
                // field index and the supplied value, then written back as a whole.
                LogicManagerValue newValue = new LogicManagerValue((LogicManagerValue)_setting.Value, _setting.Descriptor, _fieldIndex, value);
                _setting.WriteValue(newValue, null, null);
            } // end set
        } // end Value
    } // end class TargetLogicManagerFieldSetting1
} // end namespace Obtanix.Settings
