using System;
using System.Collections.Generic;
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public delegate void WriteFinishedDelegate(bool succeeded);
    public delegate void SaveFinishedDelegate();
    public delegate void SaveFailedDelegate(string failure);
    public delegate void SaveSettingDelegate(bool successful, ParameterName settingName);
    public delegate void WriteSettingDelegate(WriteSettingResult result, ParameterName settingName);

    public enum WriteSettingResult
    {
        Success,
        WriteFailed,
        Skipped
    }

    /// <summary>
    /// A connection to a device.
    /// </summary>
    public interface ISession
    {
        bool IsConnected { get; }
    }

    /// <summary>
    /// A set of basic parameters whose values are read from the device together.
    /// </summary>
    public interface IUpdateGroup
    {
        void Clear();
        void Add(IBasicParameter parameter, object requester);
        void UpdateValues();
    }

    public interface IApplicationProtocolFactory
    {
        IUpdateGroup CreateUpdateGroup(ISession session, int priority);
    }

    /// <summary>
    /// Asks for a fresh value; ValueUpdated follows when it is there.
    /// </summary>
    public interface IUpdateValue
    {
        void UpdateValue();
        void UpdateValue(int priority);
    }

    /// <summary>
    /// What every value cache gives its parameter.
    /// </summary>
    public interface IParameterValueCache : IUpdateValue
    {
        event Action ValueUpdated;
        bool HasChanges { get; }
        void ClearChanges();
        void AbortWriteRequest();
    }

    public interface IBasicParameterValueCache : IParameterValueCache
    {
        TextValue TextValue { get; }
        bool IsValued { get; }
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
    }

    public interface IArrayParameterValueCache : IParameterValueCache
    {
        int Size { get; }
        TextValue TextValue { get; }
        bool IsValued { get; }
        void WriteValues(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
        void WriteValues2(uint beginIndex, TextValue[] newValues, WriteFinishedDelegate writeFinished, int priority, object writeLock = null);
    }

    public interface IStructureParameterValueCache : IParameterValueCache
    {
        TextValue TextValue { get; }
        bool IsValued { get; }
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority);
    }

    public interface ILogicManagerParameterValueCache : IParameterValueCache
    {
        LogicManagerValue Value { get; }
        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, int priority);
    }

    /// <summary>
    /// A setting of any kind.
    /// </summary>
    public interface IParameter
    {
        ParameterName Name { get; }
        bool IsHidden { get; }
        bool IsValued { get; }
        event Action<IParameter> ValueUpdated;
        void AbortWriteRequest();

        /// <summary>
        /// Writes this parameter's value into the same-named parameter of the document.
        /// </summary>
        void WriteValue(IParameterDocument parameterDocument, WriteFinishedDelegate writeFinished);
    }

    public interface IBasicParameter : IParameter
    {
        ParameterDescriptor Descriptor { get; }
        TextValue TextValue { get; }
        bool IsDerived { get; }
        bool IsValidValue(TextValue value);
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, object writeLock);
        void WriteValue(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);
        void WriteValue2(TextValue value, WriteFinishedDelegate writeFinished, int priority, object writeLock);
    }

    /// <summary>
    /// A basic parameter with a numeric value, such as the base of a bit field.
    /// </summary>
    public interface INumericParameter : IBasicParameter
    {
    }

    public interface IArrayParameter : IParameter
    {
        ParameterDescriptor Descriptor { get; }
        int Size { get; }
        TextValue TextValue { get; }
        void UpdateValue(int priority);
        void WriteValues(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, object writeLock);
        void WriteValues2(uint beginIndex, TextValue[] values, WriteFinishedDelegate writeFinished, int priority, object writeLock);
    }

    public interface ILogicManagerParameter : IParameter
    {
        LogicManagerDescriptor Descriptor { get; }
        LogicManagerValue Value { get; set; }
        void UpdateValue(int priority);
        void WriteValue(LogicManagerValue value, WriteFinishedDelegate writeFinished, object writeLock);
    }

    /// <summary>
    /// A set of parameters: a device's, or a settings file's.
    /// </summary>
    public interface IParameterDocument
    {
        ISidDocument SidDocument { get; }
        IBasicParameter Parameter(ParameterName name);
        IParameter Parameter(ParameterDescriptor descriptor);
        IArrayParameter GetArrayParameter(ParameterName name);
        StructureParameter GetStructureParameter(ParameterName name);
        ILogicManagerParameter GetLogicManagerParameter(ParameterName name);
        IDeviceSettings GetSettingsForRead();
        void Save(SaveFinishedDelegate saveFinished, SaveFailedDelegate saveFailed, ISynchronizeInvoke synchronizeObject);
    }

    public interface ISettingsFile : IParameterDocument
    {
        string Notes { get; set; }
        void AssociateWith(ISidDocument sidDocument);
        IParameter AddSetting(ParameterDescriptor descriptor, TextValue value);
        IParameter AddSetting(StructureParameterDescriptor descriptor, TextValue value);
        IParameter AddSetting(LookupTableDescriptor descriptor, TextValue outputValue, IList<TextValue> indexValues);
        ILogicManagerParameter AddSetting(LogicManagerDescriptor descriptor);
        void RemoveSetting(ParameterName name);
        LookupTableParameter GetTableParameter(ParameterName name);
    }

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
