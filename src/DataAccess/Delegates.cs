/*
 * Callback shapes for parameter writes, file saves and the per-setting steps of moving settings
 * between a device and a file.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public delegate void WriteFinishedDelegate(bool succeeded);
    public delegate void SaveFinishedDelegate();
    public delegate void SaveFailedDelegate(string failure);
    public delegate void SaveSettingDelegate(bool successful, ParameterName settingName);
    public delegate void WriteSettingDelegate(WriteSettingResult result, ParameterName settingName);
}
