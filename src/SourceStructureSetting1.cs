/*
 * Read-only source structure view: Field resolves structure name plus field name in the source
 * settings file and wraps the result as a basic setting, or null if it is not basic.
 */
using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
	public class SourceStructureSetting1 : IStructureSetting1
	{
		readonly StructureParameter _setting;
		readonly SettingsFile _settingsFile;

		public SourceStructureSetting1(StructureParameter setting, SettingsFile sourceSettingsFile)
		{
			_setting = setting;
			_settingsFile = sourceSettingsFile;
		}
		
		public IBasicSetting1 Field(string name)
		{
			return new SourceBasicSetting1(_settingsFile.GetIParameter(new ParameterName(_setting.Name, name)) as IBasicParameter);
		}
	}
}
