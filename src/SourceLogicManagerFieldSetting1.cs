/*
 * Read-only view of one field of a logic-manager setting from the source file, selected by numeric
 * index into its LogicManagerValue.
 */
using System;

using Obtanix.DataAccess;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public class SourceLogicManagerFieldSetting1 : IBasicSetting1
    {
        private readonly ILogicManagerParameter _setting;
        private readonly uint _fieldIndex;

        public SourceLogicManagerFieldSetting1(ILogicManagerParameter setting, uint fieldIndex)
        {
            _setting = setting;
            _fieldIndex = fieldIndex;
        } // end SourceLogicManagerFieldSetting1().

        public IConvertible Value
        {
            get
            {
                // Reads the current value on each access.
                return ((LogicManagerValue)_setting.Value)[_fieldIndex];
            } // end get
            set
            {
                // Source settings must not change during conversion, so any write throws.
                throw new InvalidOperationException("Cannot set source setting value!!!");
            } // end set
        } // end Value
    } // end class SourceLogicManagerFieldSetting1
} // end namespace Obtanix.Settings
