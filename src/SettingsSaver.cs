/*
 * Saves device parameters into a settings file in four phases: basic parameters and structures,
 * then arrays, then lookup tables, then logic managers. Each call to SaveNextSetting runs the step
 * held in _currentStepAction. A begin step starts reads, sets _pendingUpdatesCount and points
 * _currentStepAction at its end step. Completion callbacks lower the count, write the value into
 * _settingsFile and report each result through the delegate from the latest SaveNextSetting call.
 * A true result means reads are pending and the caller should call again; false means the sequence
 * finished or the session is disconnected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
	public class SettingsSaver
	{
		/// <summary>
		/// Each step returns true while its phase still waits for callbacks, and false when the
		/// sequence is done or the session is disconnected.
		/// </summary>
		private delegate bool StepActionDelegate();

		/// <summary>
		/// This is replaced on every SaveNextSetting call, and all completion callbacks report
		/// through the most recent one.
		/// </summary>
		private SaveSettingDelegate _settingSaved;

		private readonly ICollection _logicManagerParameters;
		private readonly ICollection _lookupTableParameters;
		private readonly ICollection _parameters;
		private readonly ICollection _arrayParameters;
		private readonly ICollection _structureParameters;
		/// <summary>
		/// When this is empty, GetIncludeParameters returns every parameter of a collection;
		/// otherwise it filters them by these groups.
		/// </summary>
		private ICollection<GroupDescriptor> _saveSettingsGroups = new List<GroupDescriptor>();
		private readonly List<ParameterUpdateListener> _parameterListeners = new List<ParameterUpdateListener>();
		/// <summary>
		/// This counts the completions still awaited in the current phase. Each begin step sets it
		/// and each completion callback lowers it by one; an end step moves on only when it is zero
		/// or less.
		/// </summary>
		private int _pendingUpdatesCount;
		private ISettingsFile _settingsFile;
		private readonly IUpdateGroup _updateGroup;
		private readonly List<ReadLookupTableOperation> _lookupTableOperations = new List<ReadLookupTableOperation>();
		private readonly ISession _session;
		private StepActionDelegate _currentStepAction;

		public SettingsSaver(ICollection parameters, ICollection arrayParameters, ICollection lookupTableParameters, ICollection logicManagerParameters, ICollection structureParameters, ISession session, IApplicationProtocolFactory appProtocolFactory)
		{
			_parameters = parameters;
			_arrayParameters = arrayParameters;
			_lookupTableParameters = lookupTableParameters;
			_logicManagerParameters = logicManagerParameters;
			_structureParameters = structureParameters;
			_session = session;
			_updateGroup = appProtocolFactory.CreateUpdateGroup(_session, 50);
			// Every sequence begins here, and Step8 resets to this step so the same saver can run
			// the sequence again.
			_currentStepAction = Step1_BeginSaveBasicParametersAndStructures;
		}

		public ISettingsFile File
		{
			get { return _settingsFile; }
			set { _settingsFile = value; }
		}

		public ICollection<GroupDescriptor> SaveSettingsGroups
		{
			get { return _saveSettingsGroups; }
			set { _saveSettingsGroups = value; }
		}

		/// <summary>
		/// Clears the queued group reads, unsubscribes every listener and calls Abort on each
		/// lookup-table read. _currentStepAction and _pendingUpdatesCount are left unchanged.
		/// </summary>
		public void Abort()
		{
			_updateGroup.Clear();

			foreach (ParameterUpdateListener listener in _parameterListeners)
			{
				listener.StopListening();
			}

			foreach (ReadLookupTableOperation operation in _lookupTableOperations)
			{
				operation.Abort();
			}

			_parameterListeners.Clear();

			_lookupTableOperations.Clear();
		}

		private bool Step1_BeginSaveBasicParametersAndStructures()
		{
			// Returns false without changing any state, so a later call retries this step.
			if (!_session.IsConnected)
			{
				return false;
			}

			_parameterListeners.Clear();
			_updateGroup.Clear();

			// The step is switched before any reads start, so SaveNextSetting calls made while
			// they are pending land in Step2.
			_currentStepAction = Step2_EndSaveBasicParametersAndStructures;

			IParameter[] parametersToInclude = GetIncludeParameters(_parameters);
			IParameter[] structuresToInclude = GetIncludeParameters(_structureParameters);

			// With nothing to save, control falls through Step2 into the array phase within the
			// same call.
			if (parametersToInclude.Length == 0 && structuresToInclude.Length == 0)
			{
				return Step2_EndSaveBasicParametersAndStructures();
			}

			//build up parameter listeners.
			_pendingUpdatesCount = parametersToInclude.Length + structuresToInclude.Length;

			// Only non-derived parameters are queued in the update group. Structure fields and
			// derived parameters get listeners only, so they are saved when their ValueUpdated
			// event fires. Listeners are attached in three passes: non-derived parameters first,
			// then structure fields, then the remaining derived ones.
			foreach (IBasicParameter param in parametersToInclude)
			{
				if (!param.IsDerived)
				{
					_parameterListeners.Add(new ParameterUpdateListener(param, ParameterValueUpdated));
					_updateGroup.Add(param, this);
				}
			}

			foreach (IBasicParameter param in parametersToInclude)
			{
				if (param is StructureFieldParameter)
				{
					_parameterListeners.Add(new ParameterUpdateListener(param, ParameterValueUpdated));
				}
			}

			foreach (IBasicParameter param in parametersToInclude)
			{
				if (param.IsDerived && !(param is StructureFieldParameter))
				{
					_parameterListeners.Add(new ParameterUpdateListener(param, ParameterValueUpdated));
				}
			}

			foreach (StructureParameter structParam in structuresToInclude)
			{
				try
				{
					// Before its value is written, each structure gets a placeholder setting with
					// a null value. ParameterSaveFinished removes that placeholder if the write
					// fails or throws.
					ParameterSaver saver = new ParameterSaver(structParam, ParameterSaveFinished);

					_settingsFile.AddSetting(structParam.Descriptor, null);
					saver.Save(_settingsFile);
				}
				catch (Exception ex)
				{
					ParameterSaveFinished(structParam, false, ex.Message);
				}
			}

			// The queued reads are issued only after every listener is attached.
			_updateGroup.UpdateValues();

			return true;
		}

		private bool Step2_EndSaveBasicParametersAndStructures()
		{
			// While completions are pending this returns true. Otherwise it advances to Step3 and
			// runs it at once.
			if (_pendingUpdatesCount > 0)
			{
				return true;
			}

			_currentStepAction = Step3_BeginArrays;

			return Step3_BeginArrays();
		}

		private bool Step3_BeginArrays()
		{
			if (!_session.IsConnected)
			{
				return false;
			}

			IParameter[] parameters = GetIncludeParameters(_arrayParameters);
			_pendingUpdatesCount = parameters.Length;

			_currentStepAction = Step4_EndArrays;

			foreach (IParameter parameter in parameters)
			{
				// Each array reads itself, and its listener routes the update through
				// ParameterValueUpdated into SaveParameter.
				IArrayParameter arrayParameter = (IArrayParameter)parameter;

				_parameterListeners.Add(new ParameterUpdateListener(arrayParameter, ParameterValueUpdated));
				arrayParameter.UpdateValue(50);
			}

			// When there are no arrays, the phase ends immediately and control continues into
			// lookup tables.
			return _pendingUpdatesCount != 0 || Step4_EndArrays();
		}

		private bool Step4_EndArrays()
		{
			if (_pendingUpdatesCount > 0)
			{
				return true;
			}

			_currentStepAction = Step5_BeginLookupTables;
			return Step5_BeginLookupTables();
		}

		private bool Step5_BeginLookupTables()
		{
			if (!_session.IsConnected)
			{
				return false;
			}

			IParameter[] parameters = GetIncludeParameters(_lookupTableParameters);

			_pendingUpdatesCount = parameters.Length;

			_currentStepAction = Step6_EndLookupTables;

			foreach (IParameter parameter in parameters)
			{
				LookupTableParameter lookupTableParameter = (LookupTableParameter)parameter;

				// Each operation receives the settings file and reports through
				// LookupTableReadFinished. The list keeps the operations so that Abort can reach
				// them.
				_lookupTableOperations.Add(new ReadLookupTableOperation(_settingsFile, lookupTableParameter, 50, LookupTableReadFinished));
			}

			return _pendingUpdatesCount != 0 || Step6_EndLookupTables();
		}

		private bool Step6_EndLookupTables()
		{
			if (_pendingUpdatesCount > 0)
			{
				return true;
			}

			_currentStepAction = Step7_BeginLogicManagers;
			return Step7_BeginLogicManagers();
		}

		private bool Step7_BeginLogicManagers()
		{
			if (!_session.IsConnected)
			{
				return false;
			}

			IParameter[] parameters = GetIncludeParameters(_logicManagerParameters);

			_pendingUpdatesCount = parameters.Length;

			_currentStepAction = Step8_EndLogicManagers;

			foreach (IParameter parameter in parameters)
			{
				ILogicManagerParameter logicParameter = (ILogicManagerParameter)parameter;

				// Logic managers use LogicManagerValueUpdated, which copies the whole value into a
				// new setting instead of going through SaveParameter.
				_parameterListeners.Add(new ParameterUpdateListener(logicParameter, LogicManagerValueUpdated));
				logicParameter.UpdateValue(50);
			}

			return _pendingUpdatesCount != 0 || Step8_EndLogicManagers();
		}

		private bool Step8_EndLogicManagers()
		{
			if (_pendingUpdatesCount > 0)
			{
				return true;
			}

			// This ends the sequence: the step resets to Step1 and false tells the caller to stop.
			_currentStepAction = Step1_BeginSaveBasicParametersAndStructures;
			return false;
		}

		/// <summary>
		/// With no groups, the whole collection is copied. Otherwise a parameter is added once for
		/// each group whose IncludesParameter accepts its name.
		/// </summary>
		private IParameter[] GetIncludeParameters(ICollection parameters)
		{
			if (_saveSettingsGroups.Count == 0)
			{
				IParameter[] array = new IParameter[parameters.Count];
				parameters.CopyTo(array, 0);
				return array;
			}

			List<IParameter> include = new List<IParameter>();
			foreach (IParameter param in parameters)
			{
				foreach (GroupDescriptor gd in _saveSettingsGroups)
				{
					if (gd.IncludesParameter(param.Name))
					{
						include.Add(param);
					}
				}
			}

			return include.ToArray();
		}

		/// <summary>
		/// The constructor subscribes to the parameter's ValueUpdated event. Each event is
		/// forwarded to the callback together with this listener, so the saver can remove the
		/// listener and reach its parameter. StopListening is the only path that unsubscribes.
		/// </summary>
		private class ParameterUpdateListener
		{
			private readonly IParameter _parameter;
			private readonly Action<ParameterUpdateListener> _valueUpdated;

			public ParameterUpdateListener(IParameter parameter, Action<ParameterUpdateListener> valueUpdated)
			{
				_parameter = parameter;
				_valueUpdated = valueUpdated;

				_parameter.ValueUpdated += ParameterValueUpdated;
			}

			public IParameter Parameter
			{
				get { return _parameter; }
			}

			public void StopListening()
			{
				_parameter.ValueUpdated -= ParameterValueUpdated;
			}

			private void ParameterValueUpdated(IParameter parameter)
			{
				_valueUpdated(this);
			}
		}

		/// <summary>
		/// Writes one parameter into a document and reports to saveFinished in two ways: through
		/// WriteFinished when the write completes, or directly when WriteValue throws.
		/// </summary>
		private class ParameterSaver
		{
			private readonly IParameter _parameter;
			private readonly Action<IParameter, bool, string> _saveFinished;

			public ParameterSaver(IParameter parameter, Action<IParameter, bool, string> saveFinished)
			{
				_parameter = parameter;
				_saveFinished = saveFinished;
			}

			public void Save(IParameterDocument parameterDocument)
			{
				try
				{
					_parameter.WriteValue(parameterDocument, WriteFinished);
				}
				catch (Exception ex)
				{
					_saveFinished(_parameter, false, ex.Message);
				}
			}

			private void WriteFinished(bool succeeded)
			{
				_saveFinished(_parameter, succeeded, succeeded ? null : "Read Failed");
			}
		}

		/// <summary>
		/// The listener is stopped in finally, so even a throwing save ends further events for this
		/// parameter.
		/// </summary>
		private void ParameterValueUpdated(ParameterUpdateListener listener)
		{
			_pendingUpdatesCount--;
			_parameterListeners.Remove(listener);

			try
			{
				SaveParameter(listener.Parameter);
			}
			finally
			{
				listener.StopListening();
			}
		}

		private void SaveParameter(IParameter parameter)
		{
			var basicParam = parameter as IBasicParameter;
			// The descriptor and text come from the basic interface when it is present, and
			// otherwise from a cast to IArrayParameter.
			ParameterDescriptor pd = basicParam != null ? basicParam.Descriptor : ((IArrayParameter) parameter).Descriptor;
			try
			{
				if (!parameter.IsValued)
				{
					// An unvalued parameter throws into the catch block, so no setting is added
					// and the failure is traced and reported.
					throw new InvalidOperationException("Read Failed");
				}
				TextValue value = basicParam != null ? basicParam.TextValue : ((IArrayParameter) parameter).TextValue;
				_settingsFile.AddSetting(pd, value);
			}
			catch (Exception ex)
			{
				DeviceSettings.TraceSaveError(parameter, pd.CommunicationProperties.ToString(), ex.Message);
				_settingSaved(false, parameter.Name);
				return;
			}
			_settingSaved(true, parameter.Name);
		}

		/// <summary>
		/// A read failure is traced against the output array's communication properties. Success or
		/// failure is then reported under the parameter's name.
		/// </summary>
		private void LookupTableReadFinished(ReadLookupTableOperation operation)
		{
			_pendingUpdatesCount--;
			_lookupTableOperations.Remove(operation);
			if(!operation.Successful)
			{
				DeviceSettings.TraceSaveError(operation.Parameter,operation.Parameter.Descriptor.OutputArrayDescriptor.CommunicationProperties.ToString(),"Read Error.");
			}
			_settingSaved(operation.Successful, operation.Parameter.Name);
		}

		private void LogicManagerValueUpdated(ParameterUpdateListener listener)
		{
			_pendingUpdatesCount--;
			_parameterListeners.Remove(listener);

			ILogicManagerParameter logicManagerParameter = (ILogicManagerParameter)listener.Parameter;
			LogicManagerDescriptor descriptor = logicManagerParameter.Descriptor;

			try
			{
				if (!logicManagerParameter.IsValued)
				{
					throw new InvalidOperationException("Read Failed");
				}

				// The file creates a new logic manager setting for the descriptor, and the value
				// read from the device is copied into it.
				ILogicManagerParameter newParameter = _settingsFile.AddSetting(descriptor);
				newParameter.Value = logicManagerParameter.Value;
			}
			catch (Exception ex)
			{
				DeviceSettings.TraceSaveError(logicManagerParameter, descriptor.CommunicationProperties.ToString(), ex.Message);
				_settingSaved(false, logicManagerParameter.Name);
				return;
			}
			finally
			{
				// This runs on both the success and failure paths, including the early return from
				// the catch block.
				listener.StopListening();
			}

			_settingSaved(true, logicManagerParameter.Name);
		}

		/// <summary>
		/// On failure, the placeholder setting added in Step1 is removed by name before the failure
		/// is traced and reported.
		/// </summary>
		private void ParameterSaveFinished(IParameter parameter, bool succeeded, string failureString)
		{
			_pendingUpdatesCount--;

			if (!succeeded)
			{
				_settingsFile.RemoveSetting(parameter.Name);
				DeviceSettings.TraceSaveError(parameter, parameter.Name.ToString(), failureString);
				_settingSaved(false, parameter.Name);
				return;
			}

			_settingSaved(true, parameter.Name);
		}

		public bool SaveNextSetting(SaveSettingDelegate saveSettingDelegate)
		{
			// Callbacks fired after this call report through the delegate passed here.
			_settingSaved = saveSettingDelegate;
			return _currentStepAction();
		}
	}
}
