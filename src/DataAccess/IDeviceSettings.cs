/*
 * Moves settings between a device and File. SaveNextSetting and WriteNextSetting each take one
 * step and report it through their delegate. Each has an abort method. SaveSettingsGroups chooses
 * which groups are saved, and Save reports completion or failure through callbacks.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Moves settings between a device and a settings file.
    /// </summary>
    public interface IDeviceSettings
    {
        ISettingsFile File { get; set; }
        ICollection<GroupDescriptor> SaveSettingsGroups { get; set; }
        int Count { get; }
        bool ExpectSaveValuesAfterSettingsLoad { get; set; }
        bool WriteHasFailed { get; }
        bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate);
        void AbortSavingSettings();
        bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate);
        void AbortWritingSettings();
        void AssignSettingsFileProperties();
        void Save(SaveFinishedDelegate saveFinished, SaveFailedDelegate saveFailed, ISynchronizeInvoke synchronizeObject);
    }
}
