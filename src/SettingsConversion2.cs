/*
 * Lets a version-2 conversion library read the original settings and fill the target settings
 * through callbacks. RunConversion passes this object to the library as its ISettingsAccess2. The
 * library reads source values through the Source* methods and builds the target through the
 * AddTarget* methods. Each AddTarget* method looks up the target descriptor by name, adds the
 * parameter to TargetSettings, checks value counts and writes through the Target*Setting1
 * wrappers. The wrappers hold the live parameters, so reads and writes reach the settings
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Collections;
using Obtanix.SettingsConversion;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;
using Obtanix.DataAccess;

namespace Obtanix.Settings
{
	public class SettingsConversion2 : SettingsConversion, ISettingsAccess2
	{
		/// <summary>
		/// Supplied at construction and cleared by Dispose, after which CanConvert is false.
		/// </summary>
		private ISettingsConversionLibrary2 _conversionLibrary;

		public SettingsConversion2(ISidDocument targetSidDocument,
			SettingsFile originalSettings,
			ISettingsEditor settingsEditor,
			string settingsConversionDirectory,
			ISynchronizeInvoke synchronizer,
			ISettingsConversionLibrary2 conversionLibrary)
			: base(targetSidDocument, originalSettings, settingsEditor, settingsConversionDirectory, synchronizer) {
				_conversionLibrary = conversionLibrary;
		}

		public override void Dispose() {
			base.Dispose();
			_conversionLibrary = null;
		}

		/// <summary>
		/// True only when a library is present, its specification equals the target document's, and
		/// it reports that it can convert from the source settings' specification.
		/// </summary>
		public override bool CanConvert {
			get { return _conversionLibrary != null && _conversionLibrary.Specification.Equals(TargetSidDocument.Specification) &&
				_conversionLibrary.CanConvertFrom(SourceSettings.SidSpecification); }
		}

		/// <summary>
		/// Any exception escaping Convert, including those the AddTarget* methods throw, is
		/// reported through SignalConversionFailed instead of propagating.
		/// </summary>
		protected override void RunConversion() {
			try {
				_conversionLibrary.Convert(SourceSettings.SidSpecification, this, UserMessages);
				SignalConversionFinished();
			}
			catch (Exception exception) {
				SignalConversionFailed(exception);
			}
		}

		/// <summary>
		/// A parameter that is not basic becomes a wrapper around null, which fails only when its
		/// Value is read.
		/// </summary>
		public IBasicSetting1 SourceBasicSetting(string name)
		{
			return new SourceBasicSetting1(GetOriginalSetting(name) as IBasicParameter);
		}
		public IBasicSetting1 TargetBasicSetting(string name)
		{
			return new TargetBasicSetting1(GetTargetSetting(GetTargetDescriptor(name), false) as IBasicParameter);
		}

		/// <summary>
		/// A derived parameter needs its source parameter in the target first. A bitfield adds its
		/// base parameter, and an expression-derived parameter adds the parameter its expression
		/// names. Then the parameter is added and the value is written through TargetBasicSetting1,
		/// which converts value.ToString() through the data type descriptor. A base descriptor that
		/// is not a ParameterDescriptor makes the cast throw InvalidCastException.
		/// </summary>
		public void AddTargetBasicSetting(string name, IConvertible value) {
			IParameterDescriptor pd = GetTargetDescriptor(name);
			if (!(pd is ParameterDescriptor)) {
				throw new Exception(String.Format("ISettingsAccess.AddTargetBasicSetting: {0} is not a basic setting", pd.Name));
			}
			ParameterDescriptor parameterDescriptor = (ParameterDescriptor)pd;
			if (parameterDescriptor.IsDerived) {
				if (parameterDescriptor.DataTypeDescriptor is IBitFieldDataTypeDescriptor) {
					string  baseParameterName = ((IBitFieldDataTypeDescriptor)parameterDescriptor.DataTypeDescriptor).BaseParameterName.ToString();
					TargetSettings.AddSetting((ParameterDescriptor)GetTargetDescriptor(baseParameterName));
				}
				else if (parameterDescriptor.ExpressionDescriptor != null) {
					TargetSettings.AddSetting((ParameterDescriptor)GetTargetDescriptor(parameterDescriptor.ExpressionDescriptor.ParameterName.ToString()));
				}
			}
			IBasicParameter parameter = (IBasicParameter)TargetSettings.AddSetting(parameterDescriptor);
			TargetBasicSetting1 setting = new TargetBasicSetting1(parameter);
			setting.Value = value;
		}

		public IArraySetting1 SourceArraySetting(string name)
		{
			return new SourceArraySetting(GetOriginalSetting(name) as IArrayParameter);
		}
		public IArraySetting1 TargetArraySetting(string name)
		{
			return new TargetArraySetting1(GetTargetSetting(GetTargetDescriptor(name), false) as IArrayParameter);
		}
		/// <summary>
		/// The parameter is added before the length check. values is enumerated twice, by the
		/// EnumerableExtensions Count and by SetValue, so it must yield the same items both times.
		/// Example: an array of Size 4 given three values throws, and given four values fills
		/// elements 0 to 3.
		/// </summary>
		public void AddTargetArraySetting(string name, IEnumerable<IConvertible> values) {
			IParameterDescriptor pd = GetTargetDescriptor(name);
			if (!(pd is ParameterDescriptor) || !(((ParameterDescriptor)pd).DataTypeDescriptor is IArrayDescriptor)) {
				throw new Exception(String.Format("ISettingsAccess.AddTargetArraySetting: {0} is not an array", pd.Name));
			}
			ParameterDescriptor arrayParameterDescriptor = (ParameterDescriptor)pd;
			IArrayParameter parameter = (IArrayParameter)TargetSettings.AddSetting(arrayParameterDescriptor);
			if (values.Count() != parameter.Size) {
				throw new Exception(String.Format("ISettingsAccess.AddTargetArraySetting: The values length for {0} is incorrect", arrayParameterDescriptor.Name));
			}
			TargetArraySetting1 setting = new TargetArraySetting1(parameter);
			setting.SetValue(values);
		}

		/// <summary>
		/// A StructureParameter gets a wrapper that resolves its fields through SourceSettings, and
		/// a LogicManagerParameter gets its own wrapper. Any other parameter returns null rather
		/// than a wrapper.
		/// </summary>
		public IStructureSetting1 SourceStructureSetting(string name)
		{
			IParameter param = GetOriginalSetting(name);
			if (param is StructureParameter)
			{
				return new SourceStructureSetting1((StructureParameter)param, SourceSettings);
			}
			else if (param is LogicManagerParameter)
			{
				return new SourceLogicManagerSetting1((LogicManagerParameter)param);
			}

			return null;
		}
		public IStructureSetting1 TargetStructureSetting(string name)
		{
			IParameter param = GetTargetSetting(GetTargetDescriptor(name), true);
			if (param is StructureParameter)
			{
				return new TargetStructureSetting1((StructureParameter)param, TargetSettings);
			}
			else if (param is LogicManagerParameter)
			{
				return new TargetLogicManagerSetting1((LogicManagerParameter)param);
			}

			return null;
		}
		/// <summary>
		/// A structure needs one entry per field, and the structure and all its field parameters
		/// are added before any value is written. Values are then written by key, resolved as
		/// structure name plus field name. A logic manager needs exactly 10 entries, checked after
		/// its parameter is added.
		/// </summary>
		public void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues)
		{
			IParameterDescriptor pd = GetTargetDescriptor(name);
			if (!(pd is StructureParameterDescriptor) && !(pd is LogicManagerDescriptor)) {
				throw new Exception(String.Format("ISettingsAccess.AddTargetStructureSetting: {0} is neither a structure nor a logic manager ", pd.Name));
			}
			if (pd is StructureParameterDescriptor) {
				StructureParameterDescriptor spd = (StructureParameterDescriptor)pd;
				if (fieldValues.Count != spd.DataType.Fields.Count) {
					throw new Exception(String.Format("ISettingsAccess.AddTargetStructureSetting: The fieldValues length for {0} is incorrect", pd.Name));
				}
				IParameter parameter = TargetSettings.AddSetting(spd);
				// foreach casts each field descriptor to ParameterDescriptor, so a field
				// descriptor of another type throws InvalidCastException. A derived field gets its
				// bitfield base added first.
				foreach (ParameterDescriptor item in spd.FieldParameterDescriptors) {
					if (item.IsDerived) {
						AddBase(item);
					}
					TargetSettings.AddSetting(item);
				}
				foreach (KeyValuePair<string, IConvertible> pair in fieldValues) {
					TargetStructureSetting1 setting = new TargetStructureSetting1((StructureParameter)parameter, TargetSettings);
					setting.Field(pair.Key).Value = pair.Value;
				}
			}
			else if (pd is LogicManagerDescriptor) {
				LogicManagerDescriptor logicManagerDescriptor = (LogicManagerDescriptor)pd;
				LogicManagerParameter parameter = (LogicManagerParameter)TargetSettings.AddSetting(logicManagerDescriptor);
				if (fieldValues.Count != 10) {
					throw new Exception(String.Format("ISettingsAccess.AddTargetStructureSetting: The fieldValues length for {0} is incorrect", pd.Name));
				}
				foreach (KeyValuePair<string, IConvertible> pair in fieldValues) {
					TargetLogicManagerSetting1 setting = new TargetLogicManagerSetting1(parameter);
					setting.Field(pair.Key).Value = pair.Value;
				}
			}
		}

		public ILookupTableSetting1 SourceLookupTableSetting(string name) {
			return new SourceLookupTableSetting1(GetOriginalSetting(name) as LookupTableParameter);
		}
		public ILookupTableSetting1 TargetLookupTableSetting(string name) {
			return new TargetLookupTableSetting1(GetTargetSetting(GetTargetDescriptor(name), false) as LookupTableParameter);
		}

		/// <summary>
		/// The output values must match OutputArray.Size, and the dictionary must hold IndexCount
		/// entries. The output array is already written if an index check later throws.
		/// </summary>
		public void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues) {
			IParameterDescriptor pd = GetTargetDescriptor(name);
			if (!(pd is LookupTableDescriptor)) {
				throw new Exception(String.Format("ISettingsAccess.AddTargetLookupTableSetting: {0} is not a lookup table", pd.Name));
			}
			LookupTableDescriptor lookupTableDescriptor = (LookupTableDescriptor)pd;
			LookupTableParameter parameter = (LookupTableParameter)TargetSettings.AddSetting(lookupTableDescriptor);
			TargetLookupTableSetting1 setting = new TargetLookupTableSetting1(parameter);
			if (outputArrayValues.Count() != parameter.OutputArray.Size) {
				throw new Exception(String.Format("ISettingsAccess.AddTargetLookupTableSetting: The output array value length for {0} is incorrect",  parameter.OutputArray.Name));
			}
			((TargetArraySetting1)setting.OutputArray()).SetValue(outputArrayValues);
			if (indexArrayValues.Count != lookupTableDescriptor.IndexCount) {
				throw new Exception(String.Format("ISettingsAccess.AddTargetLookupTableSetting: The index array value length for {0} is incorrect", pd.Name));
			}
			int i = 0;
			foreach (KeyValuePair<string, IEnumerable<IConvertible>> pair in indexArrayValues) {
				// Index arrays are size-checked by position but written by key, so the dictionary
				// must enumerate in IndexArrays order. Example: with A (size 3) then B (size 5),
				// entries enumerated as B then A compare B's values against size 3 and throw.
				IArrayParameter indexArray = parameter.IndexArrays[i++];
				if (pair.Value.Count() != indexArray.Size) {
					throw new Exception(String.Format("ISettingsAccess.AddTargetLookupTableSetting: The index array value length for {0} is incorrect", indexArray.Name));
				}
				TargetArraySetting1 indexArraySetting = (TargetArraySetting1)setting.IndexArray(pair.Key);
				indexArraySetting.SetValue(pair.Value);
			}
		}

		public string SourceNotes
		{
			get { return SourceSettings.Notes; }
		}
		public void SetTargetNotes(string notes) {
			TargetSettings.Notes = notes;
		}

		public ICollection<string> SourceSettingNames
		{
			get { return SourceSettings.GetParameterNames(); }
		}

		/// <summary>
		/// Only bitfield descriptors are handled, and only when the base descriptor is a
		/// ParameterDescriptor; anything else adds nothing.
		/// </summary>
		private void AddBase(ParameterDescriptor parameterDescriptor) {
			if (parameterDescriptor.DataTypeDescriptor is IBitFieldDataTypeDescriptor) {
				ParameterName baseParameterName = ((IBitFieldDataTypeDescriptor)parameterDescriptor.DataTypeDescriptor).BaseParameterName;
				IParameterDescriptor pd = GetTargetDescriptor(baseParameterName.ToString());
				if (pd is ParameterDescriptor) {
					TargetSettings.AddSetting((ParameterDescriptor)pd);
				}
			}
		}
	}
}
