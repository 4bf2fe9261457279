/*
 * Builds the SID shared by the settings tests, with one descriptor of each kind and their defaults
 * and limits. AddEverySetting then adds a setting for each of them to a SettingsFile, and
 * Descriptor looks a name up among the basic and array descriptors. Several descriptors share one
 * IntegerDescriptor instance. FlagBit2 and SpeedCopy depend on Flags and Speed by name, and those
 * must exist in the same SID.
 */
using System;
using System.Linq;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

/// <summary>
/// A small SID with a setting of every kind, shared by the tests.
/// </summary>
public static class TestSid
{
    public static TextValue List(params string[] values)
    {
        // Each string is wrapped as its own TextValue, so List("1", "2", "3") is a list value of
        // three elements that prints as {1,2,3}.
        return new TextValue(values.Select(value => new TextValue(value)).ToArray());
    }

    public static SidDocument Create(string specification)
    {
        // The specification also names the identifier with ".sid", so "APP-1" gives the file name
        // APP-1.sid and the description "Pump APP-1".
        var sid = new SidDocument(specification, new ApplicationIdentifier(specification, ".sid"), "Pump " + specification);
        var integer = new IntegerDescriptor(0, 100000);
        // Speed's data type allows 0 to 100000, but its range limits are 0 to 10000. Its default
        // is 100.
        sid.Add(new ParameterDescriptor("Speed", "P1", null, AccessType.ReadWrite, integer, 0, 0, new TextValue("100"),
            new RangeLimitDescriptor(0), new RangeLimitDescriptor(10000), null, null, 0));
        sid.Add(new ParameterDescriptor("Gain", "P2", null, AccessType.ReadWrite, new FloatDescriptor(), 0, 0, new TextValue("1.5"),
            new RangeLimitDescriptor(0), new RangeLimitDescriptor(100), null, null, 0));
        sid.Add(new ParameterDescriptor("Enabled", "P3", new BooleanDescriptor(), new TextValue("True")));
        sid.Add(new ParameterDescriptor("Label", "P4", new StringDescriptor(16), new TextValue("pump")));
        sid.Add(new ParameterDescriptor("Mode", "P5", new EnumeratedIntegerDescriptor("Off", "Auto", "Manual"), new TextValue("Auto")));
        sid.Add(new ParameterDescriptor("Flags", "P6", integer, new TextValue("0")));
        // This is bit 2 of Flags. It has no default of its own, and its value is read from Flags.
        sid.Add(new ParameterDescriptor("FlagBit2", "P6.2", new BitFieldBooleanDescriptor(new ParameterName("Flags"), 2), null));
        // A read-only setting with no default and no limits, whose value comes from the expression
        // naming Speed.
        sid.Add(new ParameterDescriptor("SpeedCopy", "P7", null, AccessType.Read, integer, 0, 0, null, null, null,
            new ExpressionDescriptor(new ParameterName("Speed")), null, 0));
        sid.Add(new StructureParameterDescriptor("Motor", "S1",
            new StructureDescriptor(new[] { "Rpm", "Name" }, new IDataTypeDescriptor[] { integer, new StringDescriptor(8) }),
            List("1500", "m1")));
        sid.Add(new ParameterDescriptor("Curve", "A1", new ArrayDescriptor(integer, 3), List("1", "2", "3")));
        // Both elements are one integer wide, and the default is {4,5}.
        sid.Add(new ParameterDescriptor("Pair", "A2", new MultiParameterArrayDescriptor(
            new MultiParamArrayElementDescriptor("A2.0", integer, 1), new MultiParamArrayElementDescriptor("A2.1", integer, 1)), List("4", "5")));
        sid.Add(new LookupTableDescriptor("Table",
            new ParameterDescriptor("TableOut", "T1", new ArrayDescriptor(new FloatDescriptor(), 2), List("0.5", "1.5")),
            new ParameterDescriptor("TableX", "T2", new ArrayDescriptor(integer, 2), List("0", "10")),
            new ParameterDescriptor("TableY", "T3", new ArrayDescriptor(integer, 2), List("0", "20"))));
        // Ten entries with initial values 0 to 9.
        sid.Add(new LogicManagerDescriptor("Logic", "L1", Enumerable.Range(0, 10).Select(i => (IConvertible)i).ToArray()));
        return sid;
    }

    public static ParameterDescriptor Descriptor(ISidDocument sid, string name)
    {
        var key = new ParameterName(name);
        // Basic descriptors are searched first, and array descriptors only when that lookup gives
        // null.
        return (ParameterDescriptor)(sid.ParameterDescriptors[key] ?? sid.ArrayDescriptors[key]);
    }

    /// <summary>
    /// Adds every setting of the SID to the file, each base before what is derived from it.
    /// </summary>
    public static SettingsFile AddEverySetting(SettingsFile file, SidDocument sid)
    {
        // Structures are added first, then basic descriptors in collection order. Curve and Pair
        // are looked up by name, and the table and logic descriptors come from their own
        // collections.
        foreach (StructureParameterDescriptor structure in sid.StructureParameterDescriptors.Values)
        {
            file.AddSetting(structure);
        }
        foreach (ParameterDescriptor descriptor in sid.ParameterDescriptors.Values)
        {
            file.AddSetting(descriptor);
        }
        file.AddSetting(Descriptor(sid, "Curve"));
        file.AddSetting(Descriptor(sid, "Pair"));
        file.AddSetting((LookupTableDescriptor)sid.LookupTableDescriptors[new ParameterName("Table")]);
        file.AddSetting((LogicManagerDescriptor)sid.LogicManagerDescriptors[new ParameterName("Logic")]);
        // Returns the same file, so the call can wrap the constructor in a single expression.
        return file;
    }
}
