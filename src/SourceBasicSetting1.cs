/*
 * Read-only view of a basic source parameter: Value converts the stored text to a primitive
 * through the basic data type descriptor, and setting it throws InvalidOperationException.
 */
using System;

using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
	public class SourceBasicSetting1 : IBasicSetting1
	{
		readonly IBasicParameter _setting;
		
		public SourceBasicSetting1(IBasicParameter setting) 
		{
			_setting = setting;
		}

		public IConvertible Value 
		{
			get { return (_setting.Descriptor.DataTypeDescriptor as IBasicDataTypeDescriptor).ConvertToPrimitive(_setting.TextValue);}
			set { throw new InvalidOperationException("Cannot set source setting value!!!"); }
		}
	}
}
