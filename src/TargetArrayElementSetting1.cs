using System;

using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

/// <summary>
/// Writable view of a single element. Both the read and the write use the element's index into the
/// array's text values.
/// </summary>
public class TargetArrayElementSetting1 : IBasicSetting1
{
	readonly IArrayParameter _setting;
	readonly uint _index;
	public TargetArrayElementSetting1(IArrayParameter setting, uint index)
	{
		_setting = setting;
		_index = index;
	}

	public IConvertible Value
	{
		get { return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[_index]); }
		// Writes exactly one value starting at _index. The value is converted through the element's
		// data type descriptor from its ToString text.
		set { _setting.WriteValues(_index, new TextValue[] { DataTypeDescriptor.CreateValue(value.ToString()) }, null, null); }
	}

	IBasicDataTypeDescriptor DataTypeDescriptor
	{
		get { return (_setting.Descriptor.DataTypeDescriptor as IArrayDescriptor).DataTypeDescriptor as IBasicDataTypeDescriptor; }
	}
}
