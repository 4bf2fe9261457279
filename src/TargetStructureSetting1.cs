/*
 * Writable target structure view: Field resolves structure name plus field name in the target
 * settings file and wraps the result as a basic setting, so writes go directly to that field
 * parameter.
 */
using Obtanix.SettingsConversion;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
namespace Obtanix.Settings
{
	public class TargetStructureSetting1 : IStructureSetting1
	{
		readonly StructureParameter _setting;
		readonly SettingsFile _settingsFile;

		public TargetStructureSetting1(StructureParameter setting, SettingsFile targetSettingsFile)
		{
			_setting = setting;
			_settingsFile = targetSettingsFile;
		}
		
		public IBasicSetting1 Field(string name)
		{
			return new TargetBasicSetting1(_settingsFile.GetIParameter(new ParameterName(_setting.Name, name)) as IBasicParameter);
		}
	}
}
