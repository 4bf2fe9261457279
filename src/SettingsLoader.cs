/*
 * Copies settings read from a settings file onto target parameters in five passes: basic
 * parameters, arrays, lookup tables, logic managers and structures. The caller drives it by
 * calling WriteNextSetting repeatedly, and each call runs whatever step delegate is current. Each
 * pass first reports every target missing from the file as Skipped. It then starts one write per
 * loaded setting and sets _pendingWritesCount to the number of writes it expects. Write
 * completions decrement that count and invoke the caller's delegate, and a pass may only advance
 * once the count reaches zero. SetSettingsFile must be called before the first WriteNextSetting.
 */
#region Using directives
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Obtanix.Settings
{
    /// <summary>
    /// A resumable state machine: _currentStepAction holds the next step, and every step returns
    /// true while loading is still in progress and false once all five passes have finished.
    /// </summary>
    internal class SettingsLoader
    {
        private delegate bool StepActionDelegate();

        private readonly IParameterDocument _parameterDocument;
        private WriteSettingDelegate _settingWritten;
        private ISettingsFile _settingsFile;
        private readonly IEnumerable<ILogicManagerParameter> _targetLogicManagerParameters;
        private readonly IEnumerable<LookupTableParameter> _targetLookupTableParameters;
        private readonly IEnumerable<IBasicParameter> _targetBasicParameters;
        private readonly IEnumerable<IArrayParameter> _targetArrayParameters;
        private readonly IEnumerable<StructureParameter> _targetStructureParameters;
        /// <summary>
        /// Listeners whose writes have been started but not yet reported; Abort uses this list to
        /// cancel them.
        /// </summary>
        private List<SettingWrittenListener> _writeListeners = new List<SettingWrittenListener>();
        /// <summary>
        /// Outstanding write completions for the current pass; the End steps refuse to advance
        /// while this is above zero.
        /// </summary>
        private int _pendingWritesCount;
        /// <summary>
        /// One entry per lookup table in the current pass; each entry counts down its own component
        /// arrays.
        /// </summary>
        private List<LookupTableWrite> _pendingLookupTableWrites = new List<LookupTableWrite>();
        /// <summary>
        /// Delegate equality is used to check whether a step is still current, so a reentrant
        /// WriteNextSetting call made from inside a completion callback can advance the machine
        /// without the outer step running the next step again.
        /// </summary>
        private StepActionDelegate _currentStepAction;

        public SettingsLoader(IParameterDocument parameterDocument, ICollection parameters, ICollection arrayParameters,
            ICollection lookupTableParameters, ICollection logicManagerParameters, ICollection structureParameters)
        {
            _parameterDocument = parameterDocument;

            // Cast is lazy, so a wrong element type throws InvalidCastException when a pass
            // enumerates the collection, not here, and each pass re-enumerates these sequences.
            _targetBasicParameters = parameters.Cast<IBasicParameter>();
            _targetArrayParameters = arrayParameters.Cast<IArrayParameter>();
            _targetLookupTableParameters = lookupTableParameters.Cast<LookupTableParameter>();
            _targetLogicManagerParameters = logicManagerParameters.Cast<ILogicManagerParameter>();
            _targetStructureParameters = structureParameters.Cast<StructureParameter>();

            _currentStepAction = Step1_BeginLoadBasicParameters;
            // A true value selects the WriteValue2/WriteValues2 calls instead of
            // WriteValue/WriteValues.
            ExpectSaveValuesAfterLoad = true;
        }

        public bool ExpectSaveValuesAfterLoad { get; set; }

        /// <summary>
        /// Set by SignalSettingWritten on the first WriteFailed result; nothing in this class
        /// clears it.
        /// </summary>
        public bool WriteHasFailed { get; private set; }

        public void SetSettingsFile(ISettingsFile settingsFile)
        {
            _settingsFile = settingsFile;
        }

        /// <summary>
        /// Cancels every outstanding write and detaches its callback so later completions are
        /// ignored; _pendingWritesCount and the current step are left unchanged.
        /// </summary>
        public void Abort()
        {
            foreach (var listener in _writeListeners)
            {
                listener.Abort();
            }
            _writeListeners.Clear();
        }

        /// <summary>
        /// The delegate is stored before the step runs because skipped notices and completions
        /// invoke it, possibly during this same call.
        /// </summary>
        public bool WriteNextSetting(WriteSettingDelegate writeSettingDelegate)
        {
            _settingWritten = writeSettingDelegate;
            return _currentStepAction.Invoke();
        }

        public bool Step1_BeginLoadBasicParameters()
        {
            // While skipped names are being signalled, a reentrant WriteNextSetting only returns
            // true and does not advance the state.
            _currentStepAction = Step_NotifySkippedSettings;
            var sourceBasicParameters = GetSourceSettingsAndNotifySkipped(_targetBasicParameters,
                (parameter => _settingsFile.Parameter(parameter.Name)), IsValidBasicParameter);

            // Switching to Step2 before starting the writes lets a completion callback that
            // re-enters WriteNextSetting finish this pass and move on.
            _currentStepAction = Step2_EndLoadBasicParameters;
            // Intersect keeps target order and drops duplicate names, so each target is written at
            // most once.
            var loadedBasicParameters = _targetBasicParameters.Intersect(sourceBasicParameters, new CompareParameterName<IBasicParameter>());

            foreach (var targetParameter in loadedBasicParameters)
            {
                var sourceParameter = sourceBasicParameters.First(x => x.Name.Equals(targetParameter.Name));
                // Each write gets its own listener, which is recorded so that Abort can reach it.
                var listener = CreateListener(targetParameter, targetParameter.Descriptor.CommunicationProperties.ToString(), SettingWritten);
                try
                {
                    if (ExpectSaveValuesAfterLoad)
                    {
                    targetParameter.WriteValue2(sourceParameter.TextValue, listener.ParameterWriteFinished,
                        50, null);
                    }
                    else
                    {
                        targetParameter.WriteValue(sourceParameter.TextValue, listener.ParameterWriteFinished,
                        50, null);
                    }
                }
                catch (Exception exc)
                {
                    // A write that throws synchronously is still reported through SettingWritten
                    // so that _pendingWritesCount drops and the pass can end.
                    DeviceSettings.TraceWriteError(targetParameter, targetParameter.Descriptor.CommunicationProperties.ToString(), exc.Message);
                    listener.Result = WriteSettingResult.WriteFailed;
                    SettingWritten(listener);
                }
            }

            // If a reentrant call already moved the state past Step2, returns true; otherwise runs
            // Step2, which advances at once if every write completed synchronously.
            return _currentStepAction != Step2_EndLoadBasicParameters || _currentStepAction.Invoke();
        }

        /// <summary>
        /// A file entry that is derived or has no value is treated as absent and therefore reported
        /// as Skipped.
        /// </summary>
        private static bool IsValidBasicParameter(IBasicParameter parameter)
        {
            return parameter != null && !parameter.IsDerived && parameter.IsValued;
        }

        private SettingWrittenListener CreateListener(IParameter parameter, string identifier, Action<SettingWrittenListener> settingWrittenAction)
        {
            var listener = new SettingWrittenListener(parameter, identifier, settingWrittenAction);
            _writeListeners.Add(listener);
            return listener;
        }

        /// <summary>
        /// Returns true to mean "still loading" while writes are outstanding; on zero it chains
        /// straight into the array pass within the same call.
        /// </summary>
        private bool Step2_EndLoadBasicParameters()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step3_BeginArrays;
            return Step3_BeginArrays();
        }

        /// <summary>
        /// Normal completion path for one write; it removes the listener, counts the write down and
        /// forwards the result to the caller.
        /// </summary>
        private void SettingWritten(SettingWrittenListener listener)
        {
            _writeListeners.Remove(listener);
            _pendingWritesCount--;

            SignalSettingWritten(listener.Result, listener.ParameterName);
        }

        /// <summary>
        /// Array writes for lookup tables count against the shared-array total, while the result is
        /// reported per table by whichever LookupTableWrite owns the array.
        /// </summary>
        private void LookupTableArrayWriteFinished(SettingWrittenListener listener)
        {
            _writeListeners.Remove(listener);
            _pendingWritesCount--;

            // A shared array notifies every pending table that contains it, so each of those
            // tables counts it as done.
            foreach (var lookupTableWrite in _pendingLookupTableWrites)
            {
                lookupTableWrite.ArrayWriteFinished(listener, SignalSettingWritten);
            }
        }

        /// <summary>
        /// Every per-setting result passes through here, except Skipped notices, which go straight
        /// to _settingWritten.
        /// </summary>
        private void SignalSettingWritten(WriteSettingResult result, ParameterName name)
        {
            if (result == WriteSettingResult.WriteFailed)
            {
                WriteHasFailed = true;
            }

            _settingWritten.Invoke(result, name);
        }

        private bool Step3_BeginArrays()
        {
            _currentStepAction = Step_NotifySkippedSettings;
            var sourceArrays = GetSourceSettingsAndNotifySkipped(_targetArrayParameters,
                (parameter => _settingsFile.GetArrayParameter(parameter.Name)), IsValidParameter);

            _currentStepAction = Step4_EndLoadArrays;
            var loadedTargetArrays = _targetArrayParameters.Intersect(sourceArrays, new CompareParameterName<IArrayParameter>());

            foreach (var targetArray in loadedTargetArrays)
            {
                var sourceSetting = sourceArrays.First(x => x.Name.Equals(targetArray.Name));
                // The whole element array is written starting at index 0.
                WriteArray(targetArray, sourceSetting.TextValue.Elements, SettingWritten);
            }

            return _currentStepAction != Step4_EndLoadArrays || _currentStepAction.Invoke();
        }

        /// <summary>
        /// Used for non-basic passes, where only a missing entry in the file means skipped.
        /// </summary>
        private static bool IsValidParameter<T>(T parameter)
            where T : IParameter
        {
            return parameter != null;
        }

        /// <summary>
        /// Shared by the array pass and the lookup-table pass; settingWrittenAction decides how the
        /// completion is counted.
        /// </summary>
        private void WriteArray(IArrayParameter targetArray, TextValue[] value, Action<SettingWrittenListener> settingWrittenAction)
        {
            var listener = CreateListener(targetArray, targetArray.Descriptor.CommunicationProperties.ToString(), settingWrittenAction);
            try
            {
                if (ExpectSaveValuesAfterLoad)
                {
                    targetArray.WriteValues2(0, value, listener.ParameterWriteFinished, 50, null);
                }
                else
                {
                    targetArray.WriteValues(0, value, listener.ParameterWriteFinished, null);
                }
            }
            catch (Exception exc)
            {
                DeviceSettings.TraceWriteError(targetArray, targetArray.Descriptor.CommunicationProperties.ToString(), exc.Message);
                listener.Result = WriteSettingResult.WriteFailed;
                settingWrittenAction.Invoke(listener);
            }
        }

        /// <summary>
        /// Same gate as Step2, chaining into the lookup-table pass.
        /// </summary>
        private bool Step4_EndLoadArrays()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step5_BeginLookupTables;
            return Step5_BeginLookupTables();
        }

        private bool Step5_BeginLookupTables()
        {
            // Entries from an earlier run are discarded so that stale tables never receive array
            // completions.
            _pendingLookupTableWrites.Clear();
            _currentStepAction = Step_NotifySkippedSettings;
            var sourceLookupTables = GetSourceSettingsAndNotifySkipped(_targetLookupTableParameters,
                (parameter => _settingsFile.GetTableParameter(parameter.Name)), IsValidParameter);


            _currentStepAction = Step6_EndLoadLookupTables;
            var loadedLookupTables = _targetLookupTableParameters.Intersect(sourceLookupTables, new CompareParameterName<LookupTableParameter>());

            // Keyed by descriptor so that an array used by several tables is written only once,
            // with the values from the first table that names it.
            var arrayAndValues = new Dictionary<ParameterDescriptor, ArrayAndValue>();

            foreach (var targetLookupTable in loadedLookupTables)
            {
                var sourceSetting = sourceLookupTables.First(x => x.Name.Equals(targetLookupTable.Name));
                AddArraysAndValues(arrayAndValues, targetLookupTable, sourceSetting);
            }

            // Overrides the table count set by GetSourceSettingsAndNotifySkipped, because
            // completions arrive per distinct array. For example, two tables sharing one index
            // array, each with its own output array, give a count of 3.
            _pendingWritesCount = arrayAndValues.Count;
            foreach (var arrayAndValue in arrayAndValues)
            {
                WriteArray(arrayAndValue.Value.Array, arrayAndValue.Value.Value, LookupTableArrayWriteFinished);
            }

            return _currentStepAction != Step6_EndLoadLookupTables || _currentStepAction.Invoke();
        }

        private struct ArrayAndValue
        {
            public IArrayParameter Array;
            public TextValue[] Value;

            public ArrayAndValue(IArrayParameter array, TextValue[] value)
            {
                Array = array;
                Value = value;
            }
        }

        /// <summary>
        /// Pairs each target component array with the element values of the same component in the
        /// file's table. Index arrays are matched by position, so the file table is expected to
        /// have at least as many index arrays as the target.
        /// </summary>
        private void AddArraysAndValues(Dictionary<ParameterDescriptor, ArrayAndValue> arraysAndValues, LookupTableParameter lookupTable, LookupTableParameter settingLookupTable)
        {
            _pendingLookupTableWrites.Add(new LookupTableWrite(lookupTable));

            if (!arraysAndValues.ContainsKey(lookupTable.OutputArray.Descriptor))
            {
                arraysAndValues.Add(lookupTable.OutputArray.Descriptor, new ArrayAndValue(lookupTable.OutputArray, settingLookupTable.OutputArray.TextValue.Elements));
            }
            for (int i = 0; i < lookupTable.IndexArrays.Length; i++)
            {
                if (!arraysAndValues.ContainsKey(lookupTable.IndexArrays[i].Descriptor))
                {
                    arraysAndValues.Add(lookupTable.IndexArrays[i].Descriptor, new ArrayAndValue(lookupTable.IndexArrays[i], settingLookupTable.IndexArrays[i].TextValue.Elements));
                }
            }
        }

        /// <summary>
        /// Same gate, chaining into the logic-manager pass.
        /// </summary>
        private bool Step6_EndLoadLookupTables()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step7_BeginLogicManagers;
            return Step7_BeginLogicManagers();
        }

        private bool Step7_BeginLogicManagers()
        {
            _currentStepAction = Step_NotifySkippedSettings;
            var sourceLogicManagers = GetSourceSettingsAndNotifySkipped(_targetLogicManagerParameters,
                (parameter => _settingsFile.GetLogicManagerParameter(parameter.Name)), IsValidParameter);

            _currentStepAction = Step8_EndLoadLogicManagers;
            var loadedLogicManagers = _targetLogicManagerParameters.Intersect(sourceLogicManagers, new CompareParameterName<ILogicManagerParameter>());

            foreach (var logicManager in loadedLogicManagers)
            {
                var sourceParameter = sourceLogicManagers.First(x => x.Name.Equals(logicManager.Name));
                var listener = CreateListener(logicManager, logicManager.Descriptor.CommunicationProperties.ToString(), SettingWritten);
                try
                {
                    // Writes the source Value with no priority argument and ignores
                    // ExpectSaveValuesAfterLoad.
                    logicManager.WriteValue(sourceParameter.Value, listener.ParameterWriteFinished, null);
                }
                catch (Exception exc)
                {
                    DeviceSettings.TraceWriteError(logicManager, logicManager.Descriptor.CommunicationProperties.ToString(), exc.Message);
                    listener.Result = WriteSettingResult.WriteFailed;
                    SettingWritten(listener);
                }
            }

            return _currentStepAction != Step8_EndLoadLogicManagers ||
                   _currentStepAction.Invoke();
        }

        private bool Step8_EndLoadLogicManagers()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step9_BeginStructures;
            return Step9_BeginStructures();
        }

        private bool Step9_BeginStructures()
        {
            _currentStepAction = Step_NotifySkippedSettings;
            var sourceStructures = GetSourceSettingsAndNotifySkipped(_targetStructureParameters,
                (parameter => _settingsFile.GetStructureParameter(parameter.Name)), IsValidParameter);

            _currentStepAction = Step10_EndLoadStructures;
            var loadedStructures = _targetStructureParameters.Intersect(sourceStructures, new CompareParameterName<StructureParameter>());

            foreach (var structure in loadedStructures)
            {
                var sourceSetting = sourceStructures.First(x => x.Name.Equals(structure.Name));
                // Structures take their identifier from Descriptor.Communication rather than
                // CommunicationProperties.
                var listener = CreateListener(structure, structure.Descriptor.Communication.ToString(), SettingWritten);

                try
                {
                    // The write is issued on the source setting from the file, against
                    // _parameterDocument, not on the target structure.
                    sourceSetting.WriteValue(_parameterDocument, listener.ParameterWriteFinished);
                }
                catch (Exception exc)
                {
                    DeviceSettings.TraceWriteError(structure, structure.Descriptor.Communication.ToString(), exc.Message);
                    listener.Result = WriteSettingResult.WriteFailed;
                    SettingWritten(listener);
                }
            }

            return _currentStepAction != Step10_EndLoadStructures ||
                   _currentStepAction.Invoke();
        }

        /// <summary>
        /// Final gate: once no writes remain it rearms Step1 for a later run and returns false to
        /// signal completion.
        /// </summary>
        private bool Step10_EndLoadStructures()
        {
            if (_pendingWritesCount > 0)
            {
                return true;
            }

            _currentStepAction = Step1_BeginLoadBasicParameters;
            return false;
        }

        /// <summary>
        /// Placeholder step used while a pass is gathering source settings and reporting skips.
        /// </summary>
        private bool Step_NotifySkippedSettings()
        {
            return true;
        }

        /// <summary>
        /// Looks up each target's counterpart in the file and keeps those that pass isValid. It
        /// sets the pending count to the number kept and reports every target with no kept match as
        /// Skipped. For example, with targets A, B and C and the file holding valid A and C, the
        /// count becomes 2 and B is skipped.
        /// </summary>
        private IEnumerable<T> GetSourceSettingsAndNotifySkipped<T>(IEnumerable<T> targetSettings, Func<T, T> getSourceSetting, Func<T, bool> isValid) where T : IParameter
        {
            var loadedSettings = targetSettings.Select(targetSetting => getSourceSetting(targetSetting)).Where(sourceSetting => isValid(sourceSetting)).ToList();
            _pendingWritesCount = loadedSettings.Count;

            // Except compares by name, so the skipped names are those of the targets, in target
            // order.
            var loadedSettingSkipped = targetSettings.Except(loadedSettings, new CompareParameterName<T>());
            SignalSettingsSkipped(loadedSettingSkipped.Select(skippedSetting => skippedSetting.Name));

            return loadedSettings;
        }

        private void SignalSettingsSkipped(IEnumerable<ParameterName> skippedSettingNames)
        {
            foreach (var skippedSettingName in skippedSettingNames)
            {
                _settingWritten.Invoke(WriteSettingResult.Skipped, skippedSettingName);
            }
        }

        /// <summary>
        /// Matches parameters by Name. Hashing uses the Name's DisplayName, so two parameters this
        /// comparer treats as equal must share a DisplayName for Intersect and Except to pair them.
        /// </summary>
        private class CompareParameterName<T> : IEqualityComparer<T>
            where T : IParameter
        {
            public bool Equals(T x, T y)
            {
                return x.Name.Equals(y.Name);
            }

            public int GetHashCode(T obj)
            {
                return obj.Name.DisplayName.GetHashCode();
            }
        }

        // each instance waits for writes to complete for all underlying arrays.
        private class LookupTableWrite
        {
            private readonly LookupTableParameter _lookupTable;
            private int _pendingArrayCount;
            private WriteSettingResult _result;

            public LookupTableWrite(LookupTableParameter lookupTable)
            {
                _lookupTable = lookupTable;
                // One completion is expected for each index array plus one for the output array;
                // for example, two index arrays give 3.
                _pendingArrayCount = _lookupTable.IndexArrays.Count() + 1;
                _result = WriteSettingResult.Success;
            }

            // when write finished, notify listener
            public void ArrayWriteFinished(SettingWrittenListener listener, Action<WriteSettingResult, ParameterName> writeCompletedAction)
            {
                if (!ContainsArray(listener.ParameterName))
                {
                    return;     // wrong listener
                }

                _pendingArrayCount--;

                // A non-success result replaces the stored result, so the table reports the last
                // failure seen, or Success if none occurred.
                if (listener.Result != WriteSettingResult.Success)
                {
                    _result = listener.Result;
                }

                // Reported once, after all of this table's arrays have finished.
                if (_pendingArrayCount == 0)
                {
                    writeCompletedAction.Invoke(_result, _lookupTable.Name);
                }
            }

            // used to filter LookupTableWrite listeners
            private bool ContainsArray(ParameterName arrayName)
            {
                return _lookupTable.OutputArray.Name.Equals(arrayName) ||
                    _lookupTable.IndexArrays.Any(array => array.Name.Equals(arrayName));
            }
        }

        /// <summary>
        /// Bridges a parameter's completion callback to the loader: it records the result, traces
        /// failures using the identifier, and then calls the action supplied at creation.
        /// </summary>
        private class SettingWrittenListener
        {
            private readonly IParameter _parameter;
            private readonly string _identifier;
            private Action<SettingWrittenListener> _valueWritten;

            public SettingWrittenListener(IParameter parameter, string identifier, Action<SettingWrittenListener> valueWritten)
            {
                _parameter = parameter;
                _identifier = identifier;
                _valueWritten = valueWritten;
            }

            public ParameterName ParameterName
            {
                get { return _parameter.Name; }
            }

            /// <summary>
            /// After Abort, _valueWritten is null, so a completion that still arrives sets Result
            /// but is not forwarded.
            /// </summary>
            public void Abort()
            {
                _parameter.AbortWriteRequest();
                _valueWritten = null;
            }

            public void ParameterWriteFinished(bool didSucceed)
            {
                if (!didSucceed)
                {
                    DeviceSettings.TraceWriteError(_parameter, _identifier, "Write failed.");
                }
                Result = didSucceed ? WriteSettingResult.Success : WriteSettingResult.WriteFailed;
                SignalValueWritten();
            }

            /// <summary>
            /// Behaves like ParameterWriteFinished; the parameterName argument is not used, because
            /// the name always comes from _parameter.
            /// </summary>
            public void ParameterValueWritten(bool didSucceed, ParameterName parameterName)
            {
                if (!didSucceed)
                {
                    DeviceSettings.TraceWriteError(_parameter, _identifier, "Write failed.");
                }
                Result = didSucceed ? WriteSettingResult.Success : WriteSettingResult.WriteFailed;
                SignalValueWritten();
            }

            public WriteSettingResult Result { get; set; }

            private void SignalValueWritten()
            {
                if (_valueWritten != null)
                {
                    _valueWritten(this);
                }
            }
        }
    }
}
