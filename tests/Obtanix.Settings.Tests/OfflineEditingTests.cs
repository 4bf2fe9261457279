/*
 * Edits an in-memory settings file built from TestSid and never saves it. The first test writes
 * one value of each kind and reads it back as text, including values derived from other settings.
 * The second test checks that text which cannot be parsed, or is out of range, raises
 * ArgumentException and leaves both the stored value and the change flag untouched.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

public class OfflineEditingTests
{
    private static string Text(IParameter parameter)
    {
        var basic = parameter as IBasicParameter;
        return basic != null ? basic.TextValue.ToString() : ((IArrayParameter)parameter).TextValue.ToString();
    }

    private static void Write(SettingsFile file, string name, string value)
    {
        file.Parameter(new ParameterName(name)).WriteValue(new TextValue(value), null, null);
    }

    [Fact]
    public void SettingsOfEveryKindAreWrittenAndReadBack()
    {
        SidDocument sid = TestSid.Create("APP-1");
        SettingsFile file = TestSid.AddEverySetting(new SettingsFile(sid, "offline.set"), sid);
        // Adding the settings counts as a change, so the flag is cleared before the edits under
        // test.
        Assert.True(file.HasChanges);
        file.ClearChanges();
        Assert.False(file.HasChanges);

        Write(file, "Speed", "250");
        Write(file, "Gain", "2.25");
        Write(file, "Enabled", "False");
        Write(file, "Label", "valve");
        Write(file, "Mode", "Manual");
        Write(file, "FlagBit2", "True");
        Write(file, "Motor.Rpm", "1800");
        file.GetArrayParameter(new ParameterName("Curve")).WriteValues(1, new[] { new TextValue("9") }, null, null);
        file.GetArrayParameter(new ParameterName("Pair")).WriteValues(0, new[] { new TextValue("7"), new TextValue("8") }, null, null);
        LookupTableParameter table = file.GetTableParameter(new ParameterName("Table"));
        table.IndexArrays[1].WriteValues(0, new[] { new TextValue("5"), new TextValue("25") }, null, null);
        ILogicManagerParameter logic = file.GetLogicManagerParameter(new ParameterName("Logic"));
        logic.Value = new LogicManagerValue(logic.Value, logic.Descriptor, 3, 42);

        Assert.True(file.HasChanges);
        // Derived values follow their sources. SpeedCopy copies Speed, and setting FlagBit2 (bit 2
        // of Flags) turns Flags from 0 into 4. Curve changes only element 1, which gives {1,9,3}.
        string[] expected = { "Speed=250", "SpeedCopy=250", "Gain=2.25", "Enabled=False", "Label=valve", "Mode=Manual",
            "Flags=4", "FlagBit2=True", "Motor.Rpm=1800", "Motor.Name=m1", "Curve={1,9,3}", "Pair={7,8}" };
        foreach (string pair in expected)
        {
            // Each entry is split at '=', which relies on no expected value containing '='.
            string[] parts = pair.Split('=');
            Assert.Equal(parts[1], Text(file.GetIParameter(new ParameterName(parts[0]))));
        }
        Assert.Equal("{1800,m1}", file.GetStructureParameter(new ParameterName("Motor")).TextValue.ToString());
        Assert.Equal("{0.5,1.5}", table.OutputArray.TextValue.ToString());
        Assert.Equal("{5,25}", table.IndexArrays[1].TextValue.ToString());
        // Only entry 3 changed, so entry 4 keeps its initial value 4.
        Assert.Equal(42, logic.Value[3]);
        Assert.Equal(4, logic.Value[4]);
        file.ClearChanges();
        Assert.False(file.HasChanges);
    }

    [Fact]
    public void ValuesTheDescriptorCannotParseAreRefusedAndTheOldValueStays()
    {
        SidDocument sid = TestSid.Create("APP-1");
        SettingsFile file = TestSid.AddEverySetting(new SettingsFile(sid, "offline.set"), sid);
        file.ClearChanges();
        // Each pair breaks a different rule: non-numeric text, 20000 above Speed's limit of 10000,
        // 1e30 above Gain's limit of 100, a label longer than 16 characters, an unknown
        // enumerator, a non-boolean, 2 for a single bit, and text in an integer structure field.
        foreach (string[] refused in new[] { new[] { "Speed", "fast" }, new[] { "Speed", "20000" }, new[] { "Gain", "1e30" }, new[] { "Label", "far too long a label" },
            new[] { "Mode", "Sometimes" }, new[] { "Enabled", "maybe" }, new[] { "FlagBit2", "2" }, new[] { "Motor.Rpm", "x" } })
        {
            string before = Text(file.GetIParameter(new ParameterName(refused[0])));
            Assert.Throws<ArgumentException>(() => Write(file, refused[0], refused[1]));
            Assert.Equal(before, Text(file.GetIParameter(new ParameterName(refused[0]))));
        }
        // A refused array write leaves both elements unchanged, still {4,5}.
        Assert.Throws<ArgumentException>(() => file.GetArrayParameter(new ParameterName("Pair")).WriteValues(0, new[] { new TextValue("y") }, null, null));
        Assert.Equal("{4,5}", Text(file.GetArrayParameter(new ParameterName("Pair"))));
        // None of the refused writes set the change flag.
        Assert.False(file.HasChanges);
    }
}
