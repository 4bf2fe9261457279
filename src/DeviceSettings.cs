namespace Obtanix.Settings
{
    using Obtanix.DataAccess;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;

    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// This class will facilitate editing the values of, and saving and opening, settings files.
    /// </summary>
    public class DeviceSettings : IDeviceSettings
    {
        /// <summary>
        /// The five dictionaries are keyed by ParameterName, which is what Count looks names up by.
        /// The loader is built from their Values collections.
        /// </summary>
        private readonly IDictionary _logicManagerParameters;
        private readonly IDictionary _lookupTableParameters;
        private readonly IDictionary _arrayParameters;
        private readonly IDictionary _parameters;
        private readonly IDictionary _structureParameters;
        private ISettingsFile _settingsFile;
        private readonly ISidDocument _sidDocument;
        private readonly SettingsSaver _settingsSaver;
        private readonly SettingsLoader _settingsLoader;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSettings" /> class.
        /// </summary>
        /// <param name="parameterDocument">The parameter document.</param>
        /// <param name="parameters">Dictionary containing the list of parameters.</param>
        /// <param name="arrayParameters">The array parameters.</param>
        /// <param name="lookupTableParameters">The lookup table parameters.</param>
        /// <param name="logicManagerParameters">The logic manager parameters.</param>
        /// <param name="structureParameters">The structure parameters.</param>
        /// <param name="sidDocument">The SID document.</param>
        /// <param name="settingsSaver">The settings saver.</param>
        public DeviceSettings(IParameterDocument parameterDocument, IDictionary parameters, IDictionary arrayParameters, IDictionary lookupTableParameters, IDictionary logicManagerParameters, IDictionary structureParameters, ISidDocument sidDocument, SettingsSaver settingsSaver)
        {
            this._sidDocument = sidDocument;
            this._parameters = parameters;
            this._arrayParameters = arrayParameters;
            this._lookupTableParameters = lookupTableParameters;
            this._logicManagerParameters = logicManagerParameters;
            this._structureParameters = structureParameters;

            this._settingsSaver = settingsSaver;
            // The loader receives all five value collections, the same five that Count checks, so
            // saving and writing cover the same kinds of parameters.
            this._settingsLoader = new SettingsLoader(parameterDocument, 
                                                      this._parameters.Values, 
                                                      this._arrayParameters.Values, 
                                                      this._lookupTableParameters.Values,
                                                      this._logicManagerParameters.Values,
                                                      this._structureParameters.Values);
        }

        /// <summary>
        /// Gets or sets the file.
        /// </summary>
        /// <value>The file.</value>
        public ISettingsFile File
        {
            get { return this._settingsFile; }
            set
            {
                // The field is stored first so the getter, the saver and the loader all see the
                // same file. Assign the file only through this property so the saver and loader
                // never point at different files.
                this._settingsFile = value;
                this._settingsSaver.File = this._settingsFile;
                this._settingsLoader.SetSettingsFile(this._settingsFile);
            }
        }

        /// <summary>
        /// Gets or sets which setting groups the settings saver actually saves
        /// </summary>
        /// <value>The save settings groups.</value>
        public ICollection<GroupDescriptor> SaveSettingsGroups
        {
            get { return this._settingsSaver.SaveSettingsGroups; }
            set { this._settingsSaver.SaveSettingsGroups = value; }
        }

        /// <summary>
        /// Gets the number of settings to save.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                // With no groups selected, every setting is saved and the count is the plain sum
                // of the five dictionaries. For example, 10 + 2 + 1 + 0 + 3 gives 16.
                if (this.SaveSettingsGroups.Count == 0)
                {
                    return this._parameters.Count + this._arrayParameters.Count + this._lookupTableParameters.Count
                           + this._logicManagerParameters.Count + this._structureParameters.Count;
                }

                // The names are gathered in a list so a name is counted once even if it appears in
                // several groups. For example, groups {a, b} and {b, c} give 2 when c is in none
                // of the dictionaries.
                var settingNames = new List<ParameterName>();

                // get the list of names from all of the group descriptors
                // this makes sure that parameters that are in multiple groups don't get double counted
                foreach (GroupDescriptor group in this.SaveSettingsGroups)
                {
                    foreach (ParameterName name in group.ParameterNames)
                    {
                        // A name that no dictionary holds is skipped, so groups that list unknown
                        // parameters do not inflate the count.
                        if (this._parameters.Contains(name)
                            || this._arrayParameters.Contains(name)
                            || this._lookupTableParameters.Contains(name)
                            || this._logicManagerParameters.Contains(name)
                            || this._structureParameters.Contains(name))
                        {
                            if (!settingNames.Contains(name))
                            {
                                settingNames.Add(name);
                            }
                        }
                    }
                }

                return settingNames.Count;
            }
        }

        /// <summary>
        /// Saves the next setting to the file.
        /// </summary>
        /// <param name="saveSettingDelegate">The delegate that is called to save the setting.</param>
        /// <returns><c>true</c> if there was another setting to save, <c>false</c> if there are no more settings to save</returns>
        public bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate)
        {
            // The delegate is invoked for one setting per call. Callers keep calling until this
            // returns false.
            return this._settingsSaver.SaveNextSetting(saveSettingDelegate);
        }

        /// <summary>
        /// Aborts the save settings operation
        /// </summary>
        public void AbortSavingSettings()
        {
            this._settingsSaver.Abort();
        }

        /// <summary>
        /// Tells the settings loader to set the expected save values upon load.
        /// </summary>
        /// <value><c>true</c> if the expected value for a loaded setting is the value to be set, <c>false</c> if the expected value for the loaded 
        /// setting is whatever it is when the setting is loaded.</value>
        public bool ExpectSaveValuesAfterSettingsLoad
        {
            get { return this._settingsLoader.ExpectSaveValuesAfterLoad; }
            set { this._settingsLoader.ExpectSaveValuesAfterLoad = value; }
        }

        /// <summary>
        /// Returns true if there was at least one error/failure when writing settings to a device.
        /// </summary>
        public bool WriteHasFailed
        {
            get { return this._settingsLoader.WriteHasFailed; }
        }

        /// <summary>
        /// Writes the next setting to the device.
        /// </summary>
        /// <returns><c>true</c> if there was another setting to write, <c>false</c> if there are no more settings to write</returns>
        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            // Like SaveNextSetting, this handles one setting per call and returns false when there
            // is nothing left to write.
            return this._settingsLoader.WriteNextSetting(writeSettingDelegate);
        }

        /// <summary>
        /// Aborts the write settings operation
        /// </summary>
        public void AbortWritingSettings()
        {
            this._settingsLoader.Abort();
        }

        /// <summary>
        /// Assigns the settings file properties (the author, timestamp, etc).
        /// </summary>
        public void AssignSettingsFileProperties()
        {
            // File must be set before this is called, because the field is dereferenced without a
            // null check.
            this._settingsFile.AssociateWith(this._sidDocument);
        }

        /// <summary>
        /// Saves the device settings to its current <c>FileName</c>.
        /// </summary>
        /// <param name="saveFinished">The delegate that is called after the save is finished.</param>
        /// <param name="saveFailed">The delegate that is called after the save failed.</param>
        /// <param name="synchronizeObject">The object used to synchronize invoking the delegate on the main thread</param>
        public void Save(SaveFinishedDelegate saveFinished, SaveFailedDelegate saveFailed, ISynchronizeInvoke synchronizeObject)
        {
            // The properties are assigned before saving so the saved file carries them. The file
            // given to File must also implement IParameterDocument, or the cast throws
            // InvalidCastException.
            this.AssignSettingsFileProperties();
            ((IParameterDocument)this._settingsFile).Save(saveFinished, saveFailed, synchronizeObject);
        }

        #region Error Reporting, etc.

        /// <summary>
        /// Traces the write error.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="errorMessage">The error message.</param>
        public static void TraceWriteError(IParameter parameter, string identifier, string errorMessage)
        {
            // Hidden parameters are reported by the caller's identifier instead of their name.
            // Both branches produce the same message shape. Errors writing to the device are
            // logged under the load category.
            if (parameter.IsHidden)
            {
                Trace.WriteLine("Error writing setting " + identifier + ": " + errorMessage, "Load Settings");
            }
            else
            {
                Trace.WriteLine(string.Format("Error writing setting {0}: {1}", parameter.Name, errorMessage), "Load Settings");
            }
        }

        /// <summary>
        /// Traces the save error.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="errorMessage">The error message.</param>
        public static void TraceSaveError(IParameter parameter, string identifier, string errorMessage)
        {
            // This mirrors TraceWriteError: hidden parameters use the identifier, and all messages
            // go under the save category.
            if (parameter.IsHidden)
            {
                Trace.WriteLine("Error saving setting " + identifier + ": " + errorMessage, "Save Settings");
            }
            else
            {
                Trace.WriteLine(string.Format("Error saving setting {0}: {1}", parameter.Name, errorMessage), "Save Settings");
            }
        }

        #endregion
    }
}
