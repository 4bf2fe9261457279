namespace Obtanix.Settings
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using Obtanix.DataAccess;
    using Obtanix.SettingsConversion;
    using Obtanix.Sid;
    using Obtanix.Sid.Descriptors;
    using Obtanix.Utility;

    /// <summary>
    /// A settings file: a header and the settings by kind, keyed by ParameterName. It is edited
    /// offline, saved and opened with the BinaryFormatter: the format version, then the header,
    /// then the settings.
    /// </summary>
    public class SettingsFile : ISettingsFile
    {
        /// <summary>
        /// The newest format SettingsHeader knows.
        /// </summary>
        public const int CurrentVersion = 18;

        private readonly OrderedDictionary _parameters = new OrderedDictionary();
        private readonly OrderedDictionary _arrayParameters = new OrderedDictionary();
        private readonly OrderedDictionary _lookupTableParameters = new OrderedDictionary();
        private readonly OrderedDictionary _logicManagerParameters = new OrderedDictionary();
        private readonly OrderedDictionary _structureParameters = new OrderedDictionary();
        private SettingsHeader _header = new SettingsHeader(null, new ApplicationIdentifier(), null);
        private ISidDocument _sidDocument;
        private bool _changed;

        /// <summary>
        /// A file for the SID document, which may be null when the file is associated later.
        /// </summary>
        public SettingsFile(ISidDocument sidDocument, string filePath)
        {
            FilePath = filePath;
            if (sidDocument != null)
            {
                AssociateWith(sidDocument);
            }
        }

        public string FilePath { get; set; }

        public SettingsHeader Header
        {
            get { return _header; }
        }

        public ISidDocument SidDocument
        {
            get { return _sidDocument; }
        }

        public string SidSpecification
        {
            get { return _header.SidSpecification; }
        }

        public bool IsPartial
        {
            get { return _header.IsPartial; }
        }

        public string Notes
        {
            get { return _header.Notes; }
            set
            {
                _header.Notes = value;
                _changed = true;
            }
        }

        private IEnumerable<OrderedDictionary> Collections
        {
            get { return new[] { _structureParameters, _parameters, _arrayParameters, _lookupTableParameters, _logicManagerParameters }; }
        }

        /// <summary>
        /// Every setting, structures before the basic settings that may be their fields.
        /// </summary>
        private IEnumerable<IParameter> Settings
        {
            get { return Collections.SelectMany(collection => collection.Values.Cast<IParameter>()); }
        }

        public bool HasChanges
        {
            get { return _changed || Settings.OfType<ParameterBase>().Any(setting => setting.HasChanges); }
        }

        public void ClearChanges()
        {
            _changed = false;
            foreach (ParameterBase setting in Settings.OfType<ParameterBase>())
            {
                setting.ClearChanges();
            }
        }

        public void AssociateWith(ISidDocument sidDocument)
        {
            _sidDocument = sidDocument;
            _header.SidSpecification = sidDocument.Specification;
            _header.SidIdentifier = sidDocument.Identifier;
            _header.ApplicationDescription = sidDocument.ApplicationDescription;
            _header.StrictSpecificationCompatibility = sidDocument.EnforceStrictSettingsConversion;
            _header.PartialSettingsCreationAllowed = sidDocument.AllowPartialSettingsCreation;
        }

        public bool IsCompatibleWith(ISidDocument sidDocument)
        {
            return SidSpecification == sidDocument.Specification;
        }

        #region Settings

        /// <summary>
        /// Adds the setting at its initial value, or gives back the one the file holds.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor)
        {
            return GetIParameter(descriptor.Name) ?? AddSetting(descriptor, descriptor.InitialValue);
        }

        /// <summary>
        /// Adds the setting, replacing one of the same name in its place; a derived setting needs
        /// its base in the file already, and takes its value from it.
        /// </summary>
        public IParameter AddSetting(ParameterDescriptor descriptor, TextValue value)
        {
            int place = Remove(descriptor.Name);
            IParameter setting = ParameterBuilder.CreateSettingParameter(descriptor, this, value);
            return Store(setting is IArrayParameter ? _arrayParameters : _parameters, setting, place);
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor)
        {
            return GetIParameter(descriptor.Name) ?? AddSetting(descriptor, descriptor.InitialValue);
        }

        public IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value)
        {
            int place = Remove(descriptor.Name);
            return Store(_structureParameters, new StructureParameter(new StructureParameterValueCache(descriptor, value), descriptor), place);
        }

        public IParameter AddSetting(LookupTableDescriptor descriptor)
        {
            return GetTableParameter(descriptor.Name) ?? Store(_lookupTableParameters, ParameterBuilder.CreateLookupTableParameter(descriptor, this), Remove(descriptor.Name));
        }

        public IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues)
        {
            int place = Remove(descriptor.Name);
            return Store(_lookupTableParameters, ParameterBuilder.CreateLookupTableParameter(descriptor, this, outputValue, indexValues), place);
        }

        public ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor)
        {
            return GetLogicManagerParameter(descriptor.Name)
                ?? (ILogicManagerParameter)Store(_logicManagerParameters, new LogicManagerParameter(new LogicManagerParameterValueCache(descriptor), descriptor), Remove(descriptor.Name));
        }

        /// <summary>
        /// Stores the setting at the place of the one it replaces, or last.
        /// </summary>
        private IParameter Store(OrderedDictionary collection, IParameter setting, int place)
        {
            if (place < 0 || place > collection.Count)
            {
                collection[setting.Name] = setting;
            }
            else
            {
                collection.Insert(place, setting.Name, setting);
            }
            _changed = true;
            if (place >= 0)
            {
                Rebuild(setting.Name);
            }
            return setting;
        }

        /// <summary>
        /// Builds again the settings derived from the one replaced, since they were built over it
        /// (a base, or a structure of fields), and then those derived from them.
        /// </summary>
        private void Rebuild(ParameterName baseName)
        {
            foreach (IBasicParameter derived in _parameters.Values.OfType<IBasicParameter>().Where(parameter => parameter.IsDerived && BaseName(parameter.Descriptor).Equals(baseName)).ToList())
            {
                _parameters[derived.Name] = ParameterBuilder.CreateSettingParameter(derived.Descriptor, this, null);
                Rebuild(derived.Name);
            }
        }

        /// <summary>
        /// The setting a derived setting is built over, found as ParameterBuilder finds it.
        /// </summary>
        private static ParameterName BaseName(ParameterDescriptor descriptor)
        {
            if (descriptor.ExpressionDescriptor != null)
            {
                return descriptor.ExpressionDescriptor.ParameterName;
            }
            if (descriptor.DataTypeDescriptor is IBitFieldDataTypeDescriptor)
            {
                return ((IBitFieldDataTypeDescriptor)descriptor.DataTypeDescriptor).BaseParameterName;
            }
            return ((StructureFieldParameterDescriptor)descriptor).BaseParameterName;
        }

        public void RemoveSetting(ParameterName name)
        {
            Remove(name);
        }

        /// <summary>
        /// Removes the setting of that name; its place in its collection, or -1 when there was none.
        /// </summary>
        private int Remove(ParameterName name)
        {
            int place = -1;
            foreach (OrderedDictionary collection in Collections.Where(collection => collection.Contains(name)))
            {
                place = collection.Keys.Cast<object>().ToList().IndexOf(name);
                collection.Remove(name);
                _changed = true;
            }
            return place;
        }

        public IParameter GetIParameter(ParameterName name)
        {
            return Collections.Where(collection => collection.Contains(name)).Select(collection => (IParameter)collection[name]).FirstOrDefault();
        }

        public ICollection<string> GetParameterNames()
        {
            return Settings.Select(setting => setting.Name.ToString()).ToList();
        }

        public IBasicParameter Parameter(ParameterName name)
        {
            return _parameters[name] as IBasicParameter;
        }

        /// <summary>
        /// The file's setting of that name, or a new parameter for the descriptor that the file
        /// does not hold (such as an element of a multi-parameter array).
        /// </summary>
        public IParameter Parameter(ParameterDescriptor descriptor)
        {
            return (IParameter)_parameters[descriptor.Name] ?? ParameterBuilder.CreateSettingParameter(descriptor, this, descriptor.InitialValue);
        }

        /// <summary>
        /// An array setting, or an output or index array of a lookup table in the file.
        /// </summary>
        public IArrayParameter GetArrayParameter(ParameterName name)
        {
            return (IArrayParameter)_arrayParameters[name] ?? LookupTableParameter.FindArray(_lookupTableParameters.Values, name);
        }

        public StructureParameter GetStructureParameter(ParameterName name)
        {
            return (StructureParameter)_structureParameters[name];
        }

        public LookupTableParameter GetTableParameter(ParameterName name)
        {
            return (LookupTableParameter)_lookupTableParameters[name];
        }

        public ILogicManagerParameter GetLogicManagerParameter(ParameterName name)
        {
            return (ILogicManagerParameter)_logicManagerParameters[name];
        }

        /// <summary>
        /// Settings are read from devices: a file is never read as one.
        /// </summary>
        public IDeviceSettings GetSettingsForRead()
        {
            throw new InvalidOperationException("A settings file is not read as a device.");
        }

        #endregion

        #region Conversion

        /// <summary>
        /// A file for the target SID holding every source setting that the target SID has and can
        /// parse; each one left out is told to the user messages.
        /// </summary>
        public static SettingsFile CreateSettingsFileFromSource(SettingsFile source, ISidDocument targetSidDocument, string fileName, IUserMessages userMessages)
        {
            var target = new SettingsFile(targetSidDocument, fileName);
            target.Notes = source.Notes;
            foreach (IParameter setting in source.Settings)
            {
                try
                {
                    if (!target.CopySetting(setting, targetSidDocument))
                    {
                        userMessages.AddWarning(string.Format("Setting {0} is not in the target specification and was left out.", setting.Name.DisplayName));
                    }
                }
                catch (Exception exception)
                {
                    target.RemoveSetting(setting.Name);
                    userMessages.AddWarning(string.Format("Setting {0} was left out: {1}", setting.Name.DisplayName, exception.Message));
                }
            }
            return target;
        }

        /// <summary>
        /// Adds the setting with the source's value under the target's descriptor; false when the
        /// target has no such setting.
        /// </summary>
        private bool CopySetting(IParameter setting, ISidDocument sidDocument)
        {
            ParameterName name = setting.Name;
            var basic = setting as IBasicParameter;
            var array = setting as IArrayParameter;
            var table = setting as LookupTableParameter;
            var structure = setting as StructureParameter;
            var logicManager = setting as ILogicManagerParameter;
            if (basic != null && sidDocument.ParameterDescriptors.Contains(name))
            {
                var descriptor = (ParameterDescriptor)sidDocument.ParameterDescriptors[name];
                if (!basic.IsDerived && basic.IsValued && !descriptor.CanParse(basic.TextValue))
                {
                    throw new ArgumentException("the value " + basic.TextValue + " is not valid");
                }
                AddSetting(descriptor, basic.IsDerived ? null : basic.TextValue);
            }
            else if (array != null && sidDocument.ArrayDescriptors.Contains(name))
            {
                AddSetting((ParameterDescriptor)sidDocument.ArrayDescriptors[name], array.TextValue);
            }
            else if (table != null && sidDocument.LookupTableDescriptors.Contains(name))
            {
                AddSetting((LookupTableDescriptor)sidDocument.LookupTableDescriptors[name], table.OutputArray.TextValue,
                    table.IndexArrays.Select(index => index.TextValue).ToList());
            }
            else if (structure != null && sidDocument.StructureParameterDescriptors.ContainsKey(name))
            {
                AddSetting(sidDocument.StructureParameterDescriptors[name], structure.TextValue);
            }
            else if (logicManager != null && sidDocument.LogicManagerDescriptors.Contains(name))
            {
                AddSetting((LogicManagerDescriptor)sidDocument.LogicManagerDescriptors[name]).Value = logicManager.Value;
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Save and open

        /// <summary>
        /// Writes the file to FilePath and reports through the delegates, invoked through the
        /// synchronize object when there is one.
        /// </summary>
        public void Save(SaveFinishedDelegate saveFinished, SaveFailedDelegate saveFailed, ISynchronizeInvoke synchronizeObject)
        {
            Delegate report;
            object[] arguments = null;
            try
            {
                using (var stream = new FileStream(FilePath, FileMode.Create))
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(stream, CurrentVersion);
                    formatter.Serialize(stream, _header);
                    formatter.Serialize(stream, Settings.ToArray());
                }
                ClearChanges();
                report = saveFinished;
            }
            catch (Exception exception)
            {
                report = saveFailed;
                arguments = new object[] { exception.Message };
            }
            if (report == null)
            {
                return;
            }
            if (synchronizeObject != null)
            {
                synchronizeObject.Invoke(report, arguments);
            }
            else
            {
                report.DynamicInvoke(arguments);
            }
        }

        /// <summary>
        /// Opens a settings file of this or an older format version.
        /// </summary>
        public static SettingsFile Open(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                var formatter = new BinaryFormatter();
                int version = (int)formatter.Deserialize(stream);
                formatter.Context = new StreamingContext(StreamingContextStates.All, new DocumentSerializationContext(version));
                formatter.Binder = new LegacySerializationBinder();

                var file = new SettingsFile(null, filePath);
                file._header = (SettingsHeader)formatter.Deserialize(stream);
                foreach (IParameter setting in (IEnumerable)formatter.Deserialize(stream))
                {
                    OrderedDictionary collection = file._parameters;
                    if (setting is StructureParameter)
                    {
                        collection = file._structureParameters;
                    }
                    else if (setting is LookupTableParameter)
                    {
                        collection = file._lookupTableParameters;
                    }
                    else if (setting is ILogicManagerParameter)
                    {
                        collection = file._logicManagerParameters;
                    }
                    else if (setting is IArrayParameter)
                    {
                        collection = file._arrayParameters;
                    }
                    collection[setting.Name] = setting;
                }
                file.ClearChanges();
                return file;
            }
        }

        #endregion
    }
}
