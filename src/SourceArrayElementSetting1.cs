/*
 * A read-only setting that exposes one element of an array parameter, converted to a primitive by
 * the array's element type descriptor; assigning Value throws InvalidOperationException.
 */
using System;
using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

public class SourceArrayElementSetting1 : IBasicSetting1
{
	private readonly IArrayParameter _setting;
	private readonly uint _index;

	public SourceArrayElementSetting1(IArrayParameter setting, uint index)
	{
		_setting = setting;
		_index = index;
	}

	private IBasicDataTypeDescriptor DataTypeDescriptor
	{
		get { return ((IArrayDescriptor)_setting.Descriptor.DataTypeDescriptor).DataTypeDescriptor as IBasicDataTypeDescriptor; }
	}

	public IConvertible Value
	{
		// The array's current text value is read on every get, so the result follows later
		// updates.
		get { return DataTypeDescriptor.ConvertToPrimitive(_setting.TextValue[_index]); }
		set { throw new InvalidOperationException("Cannot set source setting value!!!"); }
	}
}
