/*
 * Writable view of a target lookup table, returning its output and index arrays as
 * TargetArraySetting1 wrappers. IndexArray returns the first index array whose descriptor name
 * equals the given name and throws when none does.
 */
using System;

using Obtanix.SettingsConversion;
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
	public class TargetLookupTableSetting1 : ILookupTableSetting1
	{
		readonly LookupTableParameter _setting;

		public TargetLookupTableSetting1(LookupTableParameter setting) 
		{
			_setting = setting;
		}

		public IArraySetting1 OutputArray()
		{
			return new TargetArraySetting1(_setting.OutputArray);
		}

		public IArraySetting1 IndexArray(string name)
		{
			foreach (IArrayParameter indexArray in _setting.IndexArrays)
			{
				if (indexArray.Descriptor.Name.ToString() == name)
				{
					return new TargetArraySetting1(indexArray);
				}
			}
			throw new Exception("Could not found Index array: " + name);
		}
	}
}
