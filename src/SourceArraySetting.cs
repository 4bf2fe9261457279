/*
 * Read-only view of an original array parameter, handing out per-element wrappers. The enumerator
 * fills a list with one wrapper per element, up to Size at the time of the call.
 */
using System.Collections.Generic;

using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
	public class SourceArraySetting : IArraySetting1
	{
		readonly IArrayParameter _setting;

		public SourceArraySetting(IArrayParameter setting) 
		{
			_setting = setting;
		}

		public IBasicSetting1 this[uint i] 
		{
			get { return new SourceArrayElementSetting1(_setting, i); }
		}

		public IEnumerator<IBasicSetting1> GetEnumerator()
		{
			List<IBasicSetting1> settings = new List<IBasicSetting1>();
			for (uint i = 0; i < _setting.Size; i++)
			{
				settings.Add(new SourceArrayElementSetting1(_setting, i));
			}
			return settings.GetEnumerator();
		}
	}
}
