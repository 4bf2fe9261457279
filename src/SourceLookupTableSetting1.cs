/*
 * Read-only view of a source lookup table, returning its arrays as SourceArraySetting wrappers.
 * IndexArray scans every index array by descriptor name: the last match wins, and with no match
 * the wrapper holds null.
 */
using Obtanix.SettingsConversion;
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
	public class SourceLookupTableSetting1 : ILookupTableSetting1
	{
		readonly LookupTableParameter _setting;

		public SourceLookupTableSetting1(LookupTableParameter setting) 
		{
			_setting = setting;
		}

		public IArraySetting1 OutputArray()
		{
			return new SourceArraySetting(_setting.OutputArray);
		}

		public IArraySetting1 IndexArray(string name)
		{
			IArrayParameter res = null;
			foreach (IArrayParameter indexArray in _setting.IndexArrays)
			{
				if (indexArray.Descriptor.Name.ToString() == name)
				{
					res = indexArray;
				}
			}
			return new SourceArraySetting(res);
		}

	}
}
