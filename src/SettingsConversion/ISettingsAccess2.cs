/*
 * For each setting kind (basic, array, structure, lookup table) there is a Source getter, a Target
 * getter returning the setting interfaces, and an AddTarget method taking raw IConvertible values.
 * Notes, source setting names, removal and editing are covered as well.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.SettingsConversion
{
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
        /// <summary>
        /// Field values are keyed by field name, the same key IStructureSetting1.Field takes.
        /// </summary>
        void AddTargetStructureSetting(string name, IDictionary<string, IConvertible> fieldValues);
        ILookupTableSetting1 SourceLookupTableSetting(string name);
        ILookupTableSetting1 TargetLookupTableSetting(string name);
        /// <summary>
        /// Index arrays are keyed by name, as ILookupTableSetting1.IndexArray looks them up.
        /// </summary>
        void AddTargetLookupTableSetting(string name, IEnumerable<IConvertible> outputArrayValues, IDictionary<string, IEnumerable<IConvertible>> indexArrayValues);
        string SourceNotes { get; }
        void SetTargetNotes(string notes);
        ICollection<string> SourceSettingNames { get; }
        void RemoveSettingFromTarget(string settingName);
        void EditSettings(IEnumerable<string> settingsNames);
    }
}
