/*
 * Writable view of a basic target parameter: Value reads the text converted through the basic
 * descriptor, and writing converts value.ToString() through the descriptor's CreateValue before
 * WriteValue.
 */
using System;

using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
	public class TargetBasicSetting1 : IBasicSetting1
	{
		readonly IBasicParameter _setting;

		public TargetBasicSetting1(IBasicParameter setting) 
		{
			_setting = setting;
		}

		public IConvertible Value 
		{
			get { return (_setting.Descriptor.DataTypeDescriptor as IBasicDataTypeDescriptor).ConvertToPrimitive(_setting.TextValue); }
			set { _setting.WriteValue(_setting.Descriptor.DataTypeDescriptor.CreateValue(value.ToString()), null, null); }
		}
	}
}
