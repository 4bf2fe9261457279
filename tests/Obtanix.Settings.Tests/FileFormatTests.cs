/*
 * Checks the binary settings file format in two ways: saving a file and reopening it, and opening
 * streams shaped like those of older writers. OpenStream uses BinaryFormatter to write a version
 * number, a header object and an array of settings, in that order. It then passes the temporary
 * file to SettingsFile.Open, so each test controls exactly what the reader gets. Written lets a
 * test record any type name together with an arbitrary set of fields, which is how the tests build
 * old header layouts and legacy parameter class names. Value reads basic and array settings as
 * text for comparison.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

public class FileFormatTests
{
    /// <summary>
    /// Serializes as any type name with the given fields, as an older program wrote it.
    /// </summary>
    [Serializable]
    private class Written : ISerializable
    {
        private readonly Type _type;
        private readonly string _typeName;
        /// <summary>
        /// The fields alternate between names and values, so the array must have an even length.
        /// </summary>
        private readonly object[] _fields;

        public Written(Type type, string typeName, params object[] fields)
        {
            _type = type;
            _typeName = typeName;
            _fields = fields;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // When typeName is null, the real full name of _type is used. In every case the
            // recorded assembly is the one of _type.
            info.FullTypeName = _typeName ?? _type.FullName;
            info.AssemblyName = _type.Assembly.FullName;
            // The loop steps by two because _fields[i] is a field name and _fields[i + 1] is its
            // value, so ("_notes", "old") adds one entry.
            for (int i = 0; i < _fields.Length; i += 2)
            {
                info.AddValue((string)_fields[i], _fields[i + 1]);
            }
        }
    }

    private static string TempPath()
    {
        // Each call gets a new GUID file name, so tests never share a file.
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".settings");
    }

    private static SettingsFile OpenStream(int version, object header, object[] settings)
    {
        string path = TempPath();
        using (var stream = File.Create(path))
        {
            var formatter = new BinaryFormatter();
            // The version, the header and then the settings array is the layout that
            // SettingsFile.Open is given to read.
            formatter.Serialize(stream, version);
            formatter.Serialize(stream, header);
            formatter.Serialize(stream, settings);
        }
        return SettingsFile.Open(path);
    }

    private static string Value(SettingsFile file, string name)
    {
        IParameter setting = file.GetIParameter(new ParameterName(name));
        var basic = setting as IBasicParameter;
        // Basic and array settings both expose TextValue, but through different interfaces. Any
        // other kind fails the cast, so callers leave out structures, tables and logic settings.
        return basic != null ? basic.TextValue.ToString() : ((IArrayParameter)setting).TextValue.ToString();
    }

    [Fact]
    public void ASavedFileOpensWithTheSameSettingsValuesAndHeader()
    {
        SidDocument sid = TestSid.Create("APP-1");
        var file = TestSid.AddEverySetting(new SettingsFile(sid, TempPath()), sid);
        // A bit field, a structure field, one array element and one logic entry each get a
        // non-default value, so every kind has something that must survive the round trip.
        file.Parameter(new ParameterName("FlagBit2")).WriteValue(new TextValue("True"), null, null);
        file.Parameter(new ParameterName("Motor.Name")).WriteValue(new TextValue("m2"), null, null);
        file.GetArrayParameter(new ParameterName("Pair")).WriteValues(1, new[] { new TextValue("6") }, null, null);
        ILogicManagerParameter logic = file.GetLogicManagerParameter(new ParameterName("Logic"));
        logic.Value = new LogicManagerValue(logic.Value, logic.Descriptor, 9, 99);
        file.Notes = "tuned";
        bool finished = false;
        // Save reports through callbacks, and the test requires the completion callback to have
        // run by the time Save returns.
        file.Save(() => finished = true, failure => Assert.Fail(failure), null);
        Assert.True(finished);
        Assert.False(file.HasChanges);

        SettingsFile opened = SettingsFile.Open(file.FilePath);
        Assert.Equal(file.GetParameterNames(), opened.GetParameterNames());
        // Motor, Table and Logic are checked separately below, because Value handles only basic
        // and array settings.
        foreach (string name in opened.GetParameterNames().Where(name => name != "Motor" && name != "Table" && name != "Logic"))
        {
            Assert.Equal(Value(file, name), Value(opened, name));
        }
        // "{1500,m2}" shows that the Rpm default was kept and that the Name written earlier was
        // saved.
        Assert.Equal("{1500,m2}", opened.GetStructureParameter(new ParameterName("Motor")).TextValue.ToString());
        // Index array 1 still matches TableY's default {0,20}.
        Assert.Equal("{0,20}", opened.GetTableParameter(new ParameterName("Table")).IndexArrays[1].TextValue.ToString());
        Assert.Equal(99, opened.GetLogicManagerParameter(new ParameterName("Logic")).Value[9]);
        Assert.Equal("tuned", opened.Notes);
        Assert.Equal("APP-1", opened.SidSpecification);
        // The file name joins the specification with the ".sid" extension given in TestSid.Create.
        Assert.Equal("APP-1.sid", opened.Header.SidIdentifier.AsFilename);
        Assert.False(opened.HasChanges);

        // Derived settings still follow their bases after opening.
        opened.Parameter(new ParameterName("Speed")).WriteValue(new TextValue("300"), null, null);
        // SpeedCopy has no value of its own; its 300 comes from its expression on Speed.
        Assert.Equal("300", Value(opened, "SpeedCopy"));
        Assert.True(opened.HasChanges);
    }

    [Fact]
    public void OlderHeaderVersionsOpenWithTheDefaultsAndACopyOfAHeaderKeepsThem()
    {
        // The version 8 header stores _sidIdentifier as the plain string "PUMP". On opening, it
        // becomes an identifier with the ".sid" extension. The strict compatibility flag is absent
        // here, so it reads false.
        SettingsFile version8 = OpenStream(8, new Written(typeof(SettingsHeader), null, "_sidIdentifier", "PUMP",
            "_sidSpecification", "APP-0", "_notes", "old", "_applicationDescription", "Pump"), new object[0]);
        Assert.Equal("PUMP.sid", version8.Header.SidIdentifier.AsFilename);
        Assert.Equal("old", version8.Notes);
        Assert.False(version8.Header.StrictSpecificationCompatibility);

        // Version 17 stores a full ApplicationIdentifier with its own extension, plus the strict
        // flag. It has no partial or load-message fields, so those take defaults: not partial, an
        // empty message, shown as a warning.
        SettingsFile version17 = OpenStream(17, new Written(typeof(SettingsHeader), null, "_sidIdentifier", new ApplicationIdentifier("PUMP", ".xsid"),
            "_strictSpecificationCompatibility", true, "_sidSpecification", "APP-0", "_notes", "", "_applicationDescription", "Pump"), new object[0]);
        Assert.Equal("PUMP.xsid", version17.Header.SidIdentifier.AsFilename);
        Assert.True(version17.Header.StrictSpecificationCompatibility);
        Assert.False(version17.IsPartial);
        Assert.Equal(string.Empty, version17.Header.LoadMessage);
        Assert.True(version17.Header.ShowLoadMessageAsWarning);

        SettingsHeader header = version17.Header;
        // Every flag is moved away from its default, so the clone has to copy each one instead of
        // resetting it.
        header.IsPartial = header.PartialSettingsCreationAllowed = true;
        header.LoadMessage = "checked";
        header.ShowLoadMessageAsWarning = false;
        var copy = (SettingsHeader)header.Clone();
        Assert.Equal(new object[] { true, true, true, "checked", false },
            new object[] { copy.StrictSpecificationCompatibility, copy.IsPartial, copy.PartialSettingsCreationAllowed, copy.LoadMessage, copy.ShowLoadMessageAsWarning });
    }

    [Fact]
    public void LegacyParameterClassesOpenAsTheCurrentParameters()
    {
        SidDocument sid = TestSid.Create("APP-1");
        var current = TestSid.AddEverySetting(new SettingsFile(sid, TempPath()), sid);
        LookupTableParameter table = current.GetTableParameter(new ParameterName("Table"));
        var logic = (LogicManagerDescriptor)sid.LogicManagerDescriptors[new ParameterName("Logic")];
        // Type names under this prefix are recorded against the assembly of SettingsFile. Opening
        // has to map each of these names to a current parameter type.
        const string Legacy = "Obtanix.Settings.Parameter.";
        Type any = typeof(SettingsFile);
        // Each element uses one legacy field layout: a string value, a nested float wrapper, a
        // string array, a table whose output array is itself a legacy array parameter, a
        // multi-parameter array that holds existing basic parameters, and a logic value.
        var settings = new object[]
        {
            new Written(any, Legacy + "Integer16Parameter", "_descriptor", TestSid.Descriptor(sid, "Speed"), "_value", "7"),
            new Written(any, Legacy + "Float32Parameter", "_descriptor", TestSid.Descriptor(sid, "Gain"),
                "_value", new Written(any, Legacy + "Float32Parameter+FloatValue", "_value", 2.5f)),
            new Written(any, Legacy + "Integer32ArrayParameter", "_descriptor", TestSid.Descriptor(sid, "Curve"), "_values", new[] { "7", "8", "9" }),
            new Written(any, Legacy + "LookupTableParameter", "_descriptor", table.Descriptor,
                "_outputArray", new Written(any, Legacy + "Float32ArrayParameter", "_descriptor", TestSid.Descriptor(sid, "TableOut"), "_values", new[] { "1.25", "2.5" }),
                "_indexArrays", table.IndexArrays),
            new Written(any, Legacy + "MultiParameterArrayParameter", "_descriptor", TestSid.Descriptor(sid, "Pair"),
                "_parameters", new IBasicParameter[] { (IBasicParameter)current.Parameter(TestSid.Descriptor(sid, "Speed")), (IBasicParameter)current.Parameter(TestSid.Descriptor(sid, "Flags")) }),
            new Written(any, Legacy + "LogicManagerParameter", "_descriptor", logic, "_value", new LogicManagerValue(null, logic, 1, 11)),
        };
        // Version 18 is written with the current header, so only the settings array is in legacy
        // form.
        SettingsFile opened = OpenStream(18, current.Header, settings);

        Assert.Equal("7", Value(opened, "Speed"));
        Assert.Equal("2.5", Value(opened, "Gain"));
        Assert.Equal("{7,8,9}", Value(opened, "Curve"));
        // Pair was given the current Speed and Flags parameters, which still hold their defaults
        // 100 and 0.
        Assert.Equal("{100,0}", Value(opened, "Pair"));
        LookupTableParameter openedTable = opened.GetTableParameter(new ParameterName("Table"));
        Assert.Equal("{1.25,2.5}", openedTable.OutputArray.TextValue.ToString());
        // The index arrays are passed as current objects, so TableX keeps its default {0,10}.
        Assert.Equal("{0,10}", openedTable.IndexArrays[0].TextValue.ToString());
        Assert.Equal(11, opened.GetLogicManagerParameter(new ParameterName("Logic")).Value[1]);
        // Only entry 1 was set, to 11. Entry 2 still reads 2, in line with the descriptor's
        // initial values 0 to 9.
        Assert.Equal(2, opened.GetLogicManagerParameter(new ParameterName("Logic")).Value[2]);
    }
}
