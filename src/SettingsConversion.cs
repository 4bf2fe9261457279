/*
 * Converts a source settings file into a settings file for a target SID document on a background
 * thread. Convert builds the target file from the source, stores the callbacks and starts a thread
 * that runs the subclass's RunConversion, which uses the protected helpers to read source
 * settings, resolve target descriptors, and create, validate or remove target settings.
 * EditSettings lets that thread hand settings to the editor on the synchronizer's thread and block
 * until the editor reports back. Results return as queued calls through the synchronizer to the
 * finished or failed callback, and ClearListeners can silence them up to the moment they run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

using Trace = System.Diagnostics.Trace;

using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.SettingsConversion;

namespace Obtanix.Settings
{
    public abstract class SettingsConversion
    {
        #region Fields

        private ISettingsEditor _settingsEditor;
        private readonly ISidDocument _targetSidDocument;
        private readonly SettingsFile _sourceSettings;
        /// <summary>
        /// Built anew by each Convert call, so it is null until Convert has run.
        /// </summary>
        private SettingsFile _targetSettings;
        private readonly string _settingsConversionDirectory;
        private readonly ISynchronizeInvoke _synchronizer;
        /// <summary>
        /// Lock object shared by EditSettings, which waits on it, and EditSettingsFinished, which
        /// pulses it.
        /// </summary>
        private readonly object _editSettingsWaitObject = new object();
        /// <summary>
        /// Set by Convert and cleared by Dispose.
        /// </summary>
        private Thread _conversionThread;
        /// <summary>
        /// Set by Convert, so subclasses see null here before a conversion starts.
        /// </summary>
        private IUserMessages _userMessages;
        private Action<SettingsFile> _conversionFinished;
        private Action<string> _conversionFailed;

        #endregion

        #region Constructor & Cleanup

        protected SettingsConversion(ISidDocument targetSidDocument, SettingsFile originalSettings, ISettingsEditor settingsEditor, string settingsConversionDirectory, ISynchronizeInvoke synchronizer)
        {
            _targetSidDocument = targetSidDocument;
            _sourceSettings = originalSettings;
            _settingsEditor = settingsEditor;
            _settingsConversionDirectory = settingsConversionDirectory;
            _synchronizer = synchronizer;
        } // end SettingsConversion().

        /// <summary>
        /// Aborts the conversion thread if one was started, ending a conversion still in progress
        /// without either callback being queued from it.
        /// </summary>
        public virtual void Dispose()
        {
            if (_conversionThread != null)
            {
                _conversionThread.Abort();
                _conversionThread = null;
            } // end if
        } // end Dispose().

        #endregion

        #region Properties

        public abstract bool CanConvert
        {
            get;
        } // end CanConvert

        protected ISidDocument TargetSidDocument { get { return _targetSidDocument; } } // end TargetSidDocument

        protected SettingsFile SourceSettings { get { return _sourceSettings; } } // end SourceSettings

        protected SettingsFile TargetSettings { get { return _targetSettings; } } // end TargetSettings

        protected IUserMessages UserMessages { get { return _userMessages; } } // end UserMessages

        #endregion

        #region Methods

        /// <summary>
        /// The target file is built with a NullUserMessages sink, so messages raised while creating
        /// it are dropped; only the conversion itself reports to the supplied userMessages.
        /// </summary>
        public void Convert(string fileName, IUserMessages userMessages, Action<SettingsFile> conversionFinished, Action<string> conversionFailed)
        {
            _targetSettings = SettingsFile.CreateSettingsFileFromSource(SourceSettings, TargetSidDocument, fileName, new NullUserMessages());
            _userMessages = userMessages;
            _conversionFinished = conversionFinished;
            _conversionFailed = conversionFailed;

            _conversionThread = new Thread(RunConversion);
            _conversionThread.Name = GetType() + " _conversionThread";
            // A background thread does not keep the process alive if the application exits
            // mid-conversion.
            _conversionThread.IsBackground = true;
            _conversionThread.Start();
        } // end Convert()

        public void ClearListeners()
        {
            _conversionFailed = null;
            _conversionFinished = null;
        } // end ClearListeners()

        /// <summary>
        /// Runs on the conversion thread; implementations report their outcome with
        /// SignalConversionFinished or SignalConversionFailed.
        /// </summary>
        protected abstract void RunConversion();

        /// <summary>
        /// Throws instead of returning null when the source file lacks the setting, so callers can
        /// treat a missing name as an error.
        /// </summary>
        protected IParameter GetOriginalSetting(string settingName)
        {
            ParameterName name = new ParameterName(settingName);
            IParameter setting = SourceSettings.GetIParameter(name);
            if (setting == null) throw new Exception("ISettingsAccess.GetOriginalSetting: Setting not found: " + settingName);
            return setting;
        } // end GetOriginalSetting().

        /// <summary>
        /// With createIfDoesNotExist false a missing setting throws; with true it is added to the
        /// target file, but only for ParameterDescriptor or LogicManagerDescriptor descriptors.
        /// </summary>
        protected IParameter GetTargetSetting(IParameterDescriptor descriptor, bool createIfDoesNotExist)
        {
            IParameter setting = TargetSettings.GetIParameter(descriptor.Name);
            if (setting == null)
            {
                if (!createIfDoesNotExist) throw new Exception("ISettingsAccess.GetTargetSetting: Setting not found: " + descriptor.Name.DisplayName);
                else if (descriptor is ParameterDescriptor) setting = TargetSettings.AddSetting(descriptor as ParameterDescriptor);
                else if (descriptor is LogicManagerDescriptor) setting = TargetSettings.AddSetting(descriptor as LogicManagerDescriptor);
                else throw new Exception("ISettingsAccess.GetTargetSetting: Descriptor type not supported: " + descriptor.Name);
            } // end if
            return setting;
        } // end GetTargetSetting().

        /// <summary>
        /// Tries the name as given, then with every dot doubled; for example "Gain.Max" is retried
        /// as "Gain..Max" before the lookup fails with an exception.
        /// </summary>
        protected IParameterDescriptor GetTargetDescriptor(string settingName)
        {
            IParameterDescriptor descriptor = SearchTargetDescriptor(settingName);
            if (descriptor == null)
            {
                descriptor = SearchTargetDescriptor(GetSettingNameWithEscapeCharacters(settingName));
                if (descriptor == null) throw new Exception("ISettingsAccess.GetTargetDescriptor: Setting descriptor not found: " + settingName);
            } // end if
            return descriptor;
        } // end GetTargetDescriptor().

        /// <summary>
        /// Throws if the setting is not an IBasicParameter or rejects the value, so nothing is
        /// written when validation fails.
        /// </summary>
        protected void ValidateValue(IParameter setting, TextValue value)
        {
            IBasicParameter basicSetting = setting as IBasicParameter;
            if (basicSetting == null) throw new Exception("ISettingsAccess.ValidateValue: Setting is not a supported type: " + setting.Name.DisplayName);
            if (!basicSetting.IsValidValue(value)) throw new Exception(String.Format("ISettingsAccess.ValidateValue: Value {0} is not valid for setting {1}.", value, setting.Name.DisplayName));
        } // end ValidateValue().

        public void RemoveSettingFromTarget(string settingName)
        {
            TargetSettings.RemoveSetting(GetTargetDescriptor(settingName).Name);
        } // end RemoveSettingFromTarget()

        /// <summary>
        /// All names are resolved first, so an unknown or absent setting throws on the conversion
        /// thread before the editor is launched.
        /// </summary>
        public void EditSettings(IEnumerable<string> settingsNames)
        {
            IList<IParameterDescriptor> descriptors = GetTargetDescriptors(settingsNames);
            // Invoke runs the editor launch on the synchronizer's thread and returns once it has
            // been started; the editor later calls EditSettingsFinished.
            _synchronizer.Invoke(new Action(() => _settingsEditor.EditSettings(TargetSettings, descriptors, EditSettingsFinished)), null);
            lock (_editSettingsWaitObject)
            {
                // Monitor.Wait releases the lock and blocks the conversion thread until
                // EditSettingsFinished pulses the same object.
                Monitor.Wait(_editSettingsWaitObject);
            } // end lock
        } // end EditSettings

        private string GetSettingNameWithEscapeCharacters(string settingName)
        { 
            return settingName.Replace(".", "..");
        } // end GetSettingNameWithEscapeCharacters()

        /// <summary>
        /// Searches plain parameters, lookup tables, arrays, logic managers and then structure
        /// parameters, returning the first match or null.
        /// </summary>
        private IParameterDescriptor SearchTargetDescriptor(string settingName)
        {
            ParameterName parameterName = new ParameterName(settingName);
            if (TargetSidDocument.ParameterDescriptors.Contains(parameterName)) return TargetSidDocument.ParameterDescriptors[parameterName] as IParameterDescriptor;
            if (TargetSidDocument.LookupTableDescriptors.Contains(parameterName)) return TargetSidDocument.LookupTableDescriptors[parameterName] as IParameterDescriptor;
            if (TargetSidDocument.ArrayDescriptors.Contains(parameterName))
            {
                // Arrays that serve as a lookup table's output or index array are rejected here,
                // so they can only be reached through their lookup table.
                if (ArrayIsOutputArrayOrIndexArray(settingName))
                {
                    throw new Exception(String.Format("Setting descriptor {0} is either an output array or an index array. It must be retrieved using corresponding lookup table.", settingName));
                }
                return TargetSidDocument.ArrayDescriptors[parameterName] as IParameterDescriptor;
            } //end if
            if (TargetSidDocument.LogicManagerDescriptors.Contains(parameterName)) return TargetSidDocument.LogicManagerDescriptors[parameterName] as IParameterDescriptor;
            if (TargetSidDocument.StructureParameterDescriptors.ContainsKey(parameterName)) return TargetSidDocument.StructureParameterDescriptors[parameterName];
            return null;
        } // end SearchTargetDescriptor()

        /// <summary>
        /// True if a lookup table has this name, or if any lookup table lists an index array whose
        /// name text equals it.
        /// </summary>
        private bool ArrayIsOutputArrayOrIndexArray(string settingName)
        {
            if (TargetSidDocument.LookupTableDescriptors.Contains(settingName)) return true;
            foreach (LookupTableDescriptor lookUpTableDescription in TargetSidDocument.LookupTableDescriptors.Values)
            {
                foreach (ParameterDescriptor paramDescriptor in lookUpTableDescription.IndexArrayDescriptors)
                {
                    if (paramDescriptor.Name.ToString() == settingName) return true;
                }
            }
            return false;
        } // end ArrayIsOutputArrayOrIndexArray()

        /// <summary>
        /// A name that resolves to a descriptor but has no setting in the target file throws rather
        /// than being skipped.
        /// </summary>
        private IList<IParameterDescriptor> GetTargetDescriptors(IEnumerable<string> settingsNames)
        {
            List<IParameterDescriptor> descriptors = new List<IParameterDescriptor>();
            foreach (string settingName in settingsNames)
            {
                IParameterDescriptor descriptor = GetTargetDescriptor(settingName);
                if (TargetSettings.GetIParameter(descriptor.Name) == null) throw new Exception("ISettingsAccess.GetDescriptors: Setting not found: " + settingName);
                descriptors.Add(descriptor);
            } // end foreach
            return descriptors;
        } // end GetTargetDescriptors

        /// <summary>
        /// Called by the editor when editing ends; the pulse wakes the thread blocked in
        /// EditSettings.
        /// </summary>
        private void EditSettingsFinished()
        {
            lock (_editSettingsWaitObject)
            {
                Monitor.Pulse(_editSettingsWaitObject);
            } // end lock
        } // end EditSettingsFinished()

        protected void SignalConversionFinished()
        {
            // The callback is read again inside the queued action, so ClearListeners called after
            // queuing but before it runs suppresses the notification.
            if (_conversionFinished != null) _synchronizer.BeginInvoke(new Action(() => { Action<SettingsFile> finished = _conversionFinished; if (finished != null) finished(TargetSettings); }), null);
        } // end SignalConversionFinished()

        protected void SignalConversionFailed(Exception e)
        {
            // Passes the full exception text, stack trace included, to the failure callback.
            if (_conversionFailed != null) _synchronizer.BeginInvoke(new Action(() => { Action<string> failed = _conversionFailed; if (failed != null) failed(e.ToString()); }), null);
        } // end SignalConversionFailed()

        #endregion

        #region Implements IUserMessages

        /// <summary>
        /// Discarding sink used when building the target file, so that step reports nothing to the
        /// user.
        /// </summary>
        private class NullUserMessages : IUserMessages
        {
            public void AddError(string error) {}
            public void AddWarning(string warning) {}
            public void AddInformation(string information) {}
        } // end NullUserMessages

        #endregion
    } // end class SettingsConversion
} // end namespace Obtanix.Settings
