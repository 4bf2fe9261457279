using System;
using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
    /// <summary>
    /// Collects what a conversion has to tell the user.
    /// </summary>
    public interface IUserMessages
    {
        void AddError(string error);
        void AddWarning(string warning);
        void AddInformation(string information);
    }

    public interface IBasicSetting1
    {
        IConvertible Value { get; set; }
    }

    public interface IArraySetting1
    {
        IBasicSetting1 this[uint i] { get; }
        IEnumerator<IBasicSetting1> GetEnumerator();
    }

    public interface IStructureSetting1
    {
        IBasicSetting1 Field(string name);
    }

    public interface ILookupTableSetting1
    {
        IArraySetting1 OutputArray();
        IArraySetting1 IndexArray(string name);
    }

    /// <summary>
    /// Writes typed values into the target settings (version 1 plug-ins).
    /// </summary>
    public interface ISettingsWrite1
    {
        void SetValue(string settingName, bool value);
        void SetValue(string settingName, short value);
        void SetValue(string settingName, int value);
        void SetValue(string settingName, byte value);
        void SetValue(string settingName, ushort value);
        void SetValue(string settingName, uint value);
        void SetValue(string settingName, float value);
        void SetValue(string settingName, decimal value);
        void SetStringValue(string settingName, string value);
        void SetEnumeratedValue(string settingName, string value);
    }

    /// <summary>
    /// What a version 1 plug-in reads from the original settings and the target settings.
    /// </summary>
    public interface ISettingsAccess1 : ISettingsWrite1
    {
        bool OriginalSettingsContains(string settingName);
        void EditSettings(string[] settingsNames);
        void RemoveSettingFromTarget(string settingName);
        bool GetOriginalBooleanValue(string settingName);
        bool GetTargetBooleanValue(string settingName);
        short GetOriginalInt16Value(string settingName);
        short GetTargetInt16Value(string settingName);
        int GetOriginalInt32Value(string settingName);
        int GetTargetInt32Value(string settingName);
        byte GetOriginalUInt8Value(string settingName);
        byte GetTargetUInt8Value(string settingName);
        ushort GetOriginalUInt16Value(string settingName);
        ushort GetTargetUInt16Value(string settingName);
        uint GetOriginalUInt32Value(string settingName);
        uint GetTargetUInt32Value(string settingName);
        float GetOriginalFloat32Value(string settingName);
        float GetTargetFloat32Value(string settingName);
        decimal GetOriginalFixed16x16Value(string settingName);
        decimal GetTargetFixed16x16Value(string settingName);
        string GetOriginalStringValue(string settingName);
        string GetTargetStringValue(string settingName);
        string GetOriginalEnumeratedValue(string settingName);
        string GetTargetEnumeratedValue(string settingName);
    }

    /// <summary>
    /// What a version 2 plug-in reads from the source settings and writes into the target.
    /// </summary>
    public interface ISettingsAccess2
    {
        IBasicSetting1 SourceBasicSetting(string name);
        IBasicSetting1 TargetBasicSetting(string name);
        void AddTargetBasicSetting(string name, IConvertible value);
        IArraySetting1 SourceArraySetting(string name);
        IArraySetting1 TargetArraySetting(string name);
        void AddTargetArraySetting(string name, IEnumerable<IConvertible> values);
        IStructureSetting1 SourceStructureSetting(string name);
        IStructureSetting1 TargetStructureSetting(string name);
        void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues);
        ILookupTableSetting1 SourceLookupTableSetting(string name);
        ILookupTableSetting1 TargetLookupTableSetting(string name);
        void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues);
        string SourceNotes { get; }
        void SetTargetNotes(string notes);
        ICollection<string> SourceSettingNames { get; }
        void RemoveSettingFromTarget(string settingName);
        void EditSettings(IEnumerable<string> settingsNames);
    }

    /// <summary>
    /// A conversion plug-in (version 1): converts settings of other specifications to its own.
    /// </summary>
    public interface ISettingsConversionLibrary1
    {
        string Specification { get; }
        bool CanConvertFrom(string sourceSpecification);
        void Convert(string sourceSpecification, ISettingsAccess1 settings, IUserMessages userMessages);
    }

    public interface ISettingsConversionLibrary2
    {
        string Specification { get; }
        bool CanConvertFrom(string sourceSpecification);
        void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages userMessages);
    }
}
