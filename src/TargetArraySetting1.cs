/*
 * Writable view of a target array parameter: indexing and enumeration give element wrappers that
 * read and write single elements, while SetValue replaces the array from the start.
 */
using System;
using System.Collections.Generic;
using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
	public class TargetArraySetting1 : IArraySetting1
	{
		readonly IArrayParameter _setting;

		public TargetArraySetting1(IArrayParameter setting) 
		{
			_setting = setting;
		}

		public IBasicSetting1 this[uint i] 
		{
			get { return new TargetArrayElementSetting1(_setting, i); }
		}
		
		public IEnumerator<IBasicSetting1> GetEnumerator()
		{
			List<IBasicSetting1> settings = new List<IBasicSetting1>();
			for (uint i = 0; i < _setting.Size; i++)
			{
				settings.Add(new TargetArrayElementSetting1(_setting, i));
			}
			return settings.GetEnumerator();
		}

		/// <summary>
		/// Each value becomes a TextValue from its ToString text, without the element descriptor's
		/// CreateValue. The values are written from index 0, and callers check the count against
		/// Size first.
		/// </summary>
		internal void SetValue(IEnumerable<IConvertible> values) {
				List<TextValue> arrayValues = new List<TextValue>();
				foreach (IConvertible value in values) {
					arrayValues.Add(new TextValue(value.ToString()));
				}
				_setting.WriteValues(0, arrayValues.ToArray(), null, null);
		}
	}
}
