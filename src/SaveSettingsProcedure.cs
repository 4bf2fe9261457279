using System;
using System.Collections.Generic;
using System.ComponentModel;

using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Settings
{
    // Launches the save operation; Verify and Upload both use this object to save settings to the file.
    // Once the settings have been saved to the file, this signals completion so the caller can continue with Verify or Upload.
    //@verify 4.13-36524
    //@upload 4.13-36798
    public class SaveSettingsProcedure : IDisposable
    {
        private enum State
        {
            Initial,
            WaitForSelectGroups, // The user is selecting groups.
            WaitForReadReply, // The device is transferring the settings.
            WaitForNotes, // The user is typing notes about the settings file.
            SaveCancelledOrFailed, // The user cancelled, or there was an error.
            SaveSucceeded, // The user finished, feel free to dispose of me.
        } // end enum State

        private SettingsFile _settingsFile;
        private IParameterDocument _parameterDocument;
        private IDeviceSettings _deviceSettings;
        private int _saveCount;
        private Action _saveFinished;
        private Action<String> _saveFailed;
        private State _currentState = State.Initial;
        private bool _oneOrMoreSettingsReadFailed;
        private readonly bool _saveToFileWhenFinished;
        private readonly bool _alwaysRequestGroups;

        //@verify SaveSettingsProcedure created
        public SaveSettingsProcedure(
            IParameterDocument parameterDocument,
            SettingsFile settingsFile,
            bool saveToFileWhenFinished,
            bool alwaysRequestGroups,
            Action saveFinished,
            Action<String> saveFailed)
        {
            _parameterDocument = parameterDocument;
            _settingsFile = settingsFile;
            _saveToFileWhenFinished = saveToFileWhenFinished;
            _alwaysRequestGroups = alwaysRequestGroups;
            _saveFinished = saveFinished;
            _saveFailed = saveFailed;
        } // end SaveSettingsProcedure().

        //@verify SaveSettingsProcedure destroyed
        public void Dispose()
        {
            // Setting the cancelled state first makes any late SettingSaved reply return early
            // instead of touching the cleared _deviceSettings.
            _currentState = State.SaveCancelledOrFailed;
            _deviceSettings = null;
            _parameterDocument = null;
            ClearDelegates();
        } // end Dispose().

        //@verify ready for groups signal
        public event Action<IParameterDocument> ReadyForGroups;

        //@verify save started signal
        public event Action<Int32> SaveStarted;

        //@verify setting read signal
        public event Action<Int32> SettingRead;

        //@verify ready for notes signal
        public event Action ReadyForNotes;

        private void ClearDelegates()
        {
            ReadyForGroups = null;
            SaveStarted = null;
            SettingRead = null;
            ReadyForNotes = null;
        } // end ClearDelegates().

        // Choreograph the "write settings to file" operation; when finished, signal the caller.
        //@verify group selection
        public void Start()
        {
            VerifyCurrentStateIs(State.Initial);

            // If the user should be given the option to select including groups...
            if (_alwaysRequestGroups || _parameterDocument.SidDocument.SupportsGroups)
            {
                SignalSelectGroups();
            }
            else
            {
                // ...otherwise, assume no groups and start saving settings.
                ContinueSaveWithGroups(new GroupDescriptor[0]);
            } // end if
        } // end Start().

        //@verify cancel procedure
        public void Cancel(String reason)
        {
            // Aborting the device transfer before signalling keeps a pending read from continuing
            // after the caller has been told of the failure.
            if (_deviceSettings != null)
            {
                _deviceSettings.AbortSavingSettings();
                _deviceSettings = null;
            } // end if
            SignalFailed(reason);
        } // end Cancel().

        //@verify SaveSettingsFailed signals failure
        private void SignalFailed(String failure)
        {
            // The state is set before the callback runs so replies arriving during or after it are
            // ignored.
            _currentState = State.SaveCancelledOrFailed;
            if (_saveFailed != null)
            {
                _saveFailed(failure);
                // The failure callback is cleared after use so Cancel, a read failure and a file
                // failure together report at most once.
                _saveFailed = null;
            } // end if
        } // end SignalFailed().

        //@verify prepare to save
        //@verify groups were selected initiates save
        private void SignalSelectGroups()
        {
            _currentState = State.WaitForSelectGroups;
            if (ReadyForGroups != null)
            {
                ReadyForGroups(_parameterDocument);
            } // end if
        } // end SignalSelectGroups().

        //@verify initial read
        // User has given an "ok" to save, start the operation by launching an initial read.
        public void ContinueSaveWithGroups(ICollection<GroupDescriptor> groups)
        {
            _deviceSettings = _parameterDocument.GetSettingsForRead();
            _deviceSettings.File = _settingsFile;
            _deviceSettings.SaveSettingsGroups = groups;

            // Zero settings is treated as failure, not as an empty successful save, so the caller
            // never gets a file with nothing in it.
            if (_deviceSettings.Count == 0)
            {
                SignalFailed("There are no settings that can be saved.  The set of parameters to be saved either has no writeable parameters or your current security level is not authorized.");
            }
            else
            {
                SignalSaveStarted();

                // Start the first setting read in the _deviceSettings's list.
                if (!_deviceSettings.SaveNextSetting(SettingSaved))
                {
                    // Ah, an empty settings device?  Do all the settings-finished processing.
                    AllSettingsSaved();
                } // end if
            } // end if
        } // end ContinueSaveWithGroups().

        //@verify signal save started
        private void SignalSaveStarted()
        {
            _currentState = State.WaitForReadReply;
            if (SaveStarted != null)
            {
                SaveStarted(_deviceSettings.Count);
            } // end if
        } // end SignalSaveStarted().

        //@verify settings are read
        // An individual setting has finished saving.  Read the next setting in the _deviceSettings's list.
        private void SettingSaved(Boolean successful, ParameterName settingName)
        {
            // If we've already failed (user cancelled, or things are going haywire)...
            if (_currentState == State.SaveCancelledOrFailed)
            {
                // ...Ignore the cancellation acknowledgement we just received.
                return;
            } // end if

            // Reached only while a read is outstanding; a reply arriving in any other live state
            // means the sequence is broken, so it throws rather than counting.
            VerifyCurrentStateIs(State.WaitForReadReply);

            if (!successful)
            {
                // A failed read does not stop the sequence; the remaining settings are still read
                // and the failure is reported once at the end.
                _oneOrMoreSettingsReadFailed = true;
            } // end if

            // Counts every reply, failed or not, so SettingRead reaches the Count reported by
            // SaveStarted when all replies are in.
            _saveCount++;
            SignalSettingRead();

            if (!_deviceSettings.SaveNextSetting(SettingSaved))
            {
                AllSettingsSaved();
            } // end if
        } // end SettingSaved().

        //@verify all settings read
        // All the settings have been transferred from the device.
        private void AllSettingsSaved()
        {
            if (_oneOrMoreSettingsReadFailed)
            {
                SignalFailed("The file settings were partially read and need to be resaved.  See the diagnostics log for more information.");
            }
            else
            {
                SignalWaitForNotes();
            } // end if
        } // end AllSettingsSaved().

        //@verify signal setting read
        private void SignalSettingRead()
        {
            if (SettingRead != null)
            {
                SettingRead(_saveCount);
            } // end if
        } // end SignalSettingRead().

        //@verify signal notes verification
        private void SignalWaitForNotes()
        {
            if (ReadyForNotes != null)
            {
                ReadyForNotes();
            } // end if
        } // end SignalWaitForNotes().

        //@verify notes verified
        public void ContinueSaveWithNotes(String notes, ISynchronizeInvoke synchronizer)
        {
            // Add notes to the settings file.
            _deviceSettings.File.Notes = notes;

            // When not writing the file now, only the file properties are assigned and success is
            // signalled at once, leaving the write to the caller.
            if (_saveToFileWhenFinished)
            {
                // Save to the current file, overwriting it.
                _deviceSettings.Save(SaveSettingsFinished, SaveSettingsFailed, synchronizer);
            }
            else
            {
                _deviceSettings.AssignSettingsFileProperties();
                SaveSettingsFinished();
            } // end if
        } // end ContinueSaveWithNotes().

        //@verify save settings finished
        private void SaveSettingsFinished()
        {
            SignalSaveSucceeded();
        } // end SaveSettingsFinished().

        //@verify save settings cancelled
        private void SaveSettingsFailed(String failure)
        {
            // The detailed reason goes only to the trace log; the user sees a general message.
            System.Diagnostics.Trace.WriteLine("Save settings failed: " + failure, "Save Settings");
            SignalFailed("An error occurred while saving the settings.  See the diagnostics log for more information.");
        } // end SaveSettingsFailed().

        //@verify SaveSettingsSucceeded
        private void SignalSaveSucceeded()
        {
            _currentState = State.SaveSucceeded;
            if (_saveFinished != null)
            {
                _saveFinished();
            } // end if
        } // end SignalSaveSucceeded().

        // @verify Current state is verified.
        private void VerifyCurrentStateIs(State expectedState)
        {
            // Any call out of sequence, such as Start called twice, throws without a message.
            if (_currentState != expectedState)
            {
                throw new InvalidOperationException();
            } // end if
        } // end VerifyCurrentStateIs().

    } // end class SaveSettingsProcedure
} // end namespace Obtanix.Settings
