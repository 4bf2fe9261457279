/*
 * Implements ISettingsConversionLibrary2 for the "PUMP/2" specification. Convert reads source
 * settings through ISettingsAccess2, adds or changes target settings and notes, and reports one
 * information message. Doubled turns any array setting into a list of doubles, each twice its
 * element.
 */
using System;
using System.Collections.Generic;
using Obtanix.SettingsConversion;

/// <summary>
/// A version-2 conversion plug-in for the tests: doubles what it copies from the source. The
/// source specification "BAD" makes it throw, "EDIT" makes it ask the editor, and it refuses "OLD".
/// </summary>
public class Library2 : ISettingsConversionLibrary2
{
    public string Specification { get { return "PUMP/2"; } }

    public bool CanConvertFrom(string sourceSpecification)
    {
        return sourceSpecification != "OLD";
    }

    public void Convert(string sourceSpecification, ISettingsAccess2 settings, IUserMessages userMessages)
    {
        if (sourceSpecification == "BAD")
        {
            throw new InvalidOperationException("cannot convert");
        }
        if (sourceSpecification == "EDIT")
        {
            // After the editor step, the notes are built from the target's Speed value, and
            // Convert returns without copying anything.
            settings.EditSettings(new[] { "Speed" });
            settings.SetTargetNotes("edited " + settings.TargetBasicSetting("Speed").Value);
            return;
        }
        // With a source Speed of 7, the target gets 14.
        settings.AddTargetBasicSetting("Speed", settings.SourceBasicSetting("Speed").Value.ToInt64(null) * 2);
        settings.AddTargetBasicSetting("FlagBit2", true);
        settings.AddTargetArraySetting("Curve", Doubled(settings.SourceArraySetting("Curve")));
        // Structure fields are set in place on an existing target setting instead of being added.
        settings.TargetStructureSetting("Motor").Field("Rpm").Value = settings.SourceStructureSetting("Motor").Field("Rpm").Value.ToInt64(null) * 2;
        ILookupTableSetting1 table = settings.SourceLookupTableSetting("Table");
        settings.AddTargetLookupTableSetting("Table", Doubled(table.OutputArray()), new Dictionary<string, IEnumerable<IConvertible>>
            { { "TableX", Doubled(table.IndexArray("TableX")) }, { "TableY", Doubled(table.IndexArray("TableY")) } });
        // Logic is read as a structure: the source field BinaryOperator1 is doubled and written to
        // the target field DelayOff.
        settings.TargetStructureSetting("Logic").Field("DelayOff").Value = settings.SourceStructureSetting("Logic").Field("BinaryOperator1").Value.ToInt32(null) * 2;
        settings.SetTargetNotes(settings.SourceNotes + " converted");
        userMessages.AddInformation("doubled");
    }

    private static List<IConvertible> Doubled(IArraySetting1 array)
    {
        var values = new List<IConvertible>();
        foreach (IBasicSetting1 element in array)
        {
            // Every element is converted to double, so an integer array {1,2,3} comes back as the
            // doubles 2, 4 and 6.
            values.Add(element.Value.ToDouble(null) * 2);
        }
        return values;
    }
}
