/*
 * Tests SaveSettingsProcedure and loading through IDeviceSettings against a DeviceStandIn built
 * from the TestSid "APP-1". The device answers reads and writes only when Answer is called, so
 * each test advances the procedure by calling Answer between steps. Procedure records the outcome
 * in one ordered event list: "groups", "notes", "saved", or the failure message. Load writes a
 * file into the device one WriteNextSetting step at a time, answering the queued writes after each
 * step, and gathers one result per setting name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obtanix.DataAccess;
using Obtanix.DeviceStub;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

public class DeviceSettingsTests
{
    /// <summary>
    /// These texts are compared exactly against what the failure callback receives.
    /// </summary>
    private const string PartlyRead = "The file settings were partially read and need to be resaved.  See the diagnostics log for more information.";
    private const string SaveFailed = "An error occurred while saving the settings.  See the diagnostics log for more information.";
    private const string NoSettings = "There are no settings that can be saved.  The set of parameters to be saved either has no writeable parameters or your current security level is not authorized.";

    private static ParameterName N(string name)
    {
        return new ParameterName(name);
    }

    private static string TempPath()
    {
        // Each call makes a new directory, so the files of different tests and loops never
        // collide.
        string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        return Path.Combine(directory, "device.set");
    }

    private static void Write(SettingsFile file, string name, string value)
    {
        file.Parameter(N(name)).WriteValue(new TextValue(value), null, null);
    }

    private static SaveSettingsProcedure Procedure(DeviceStandIn device, SettingsFile file, List<string> events, bool saveToFile)
    {
        // The success callback records "saved", and the failure callback records its message text.
        var procedure = new SaveSettingsProcedure(device, file, saveToFile, false, () => events.Add("saved"), events.Add);
        procedure.ReadyForGroups += document => events.Add("groups");
        procedure.ReadyForNotes += () => events.Add("notes");
        return procedure;
    }

    private static Dictionary<string, WriteSettingResult> Load(DeviceStandIn device, SettingsFile file, bool expectSaveValues = true)
    {
        IDeviceSettings settings = device.GetSettingsForRead();
        settings.File = file;
        settings.ExpectSaveValuesAfterSettingsLoad = expectSaveValues;
        var results = new Dictionary<string, WriteSettingResult>();
        // Dictionary.Add throws on a repeated name, so each setting may report only once.
        while (settings.WriteNextSetting((result, name) => results.Add(name.ToString(), result)))
        {
            // Every step that continues must have queued at least one device action; a step that
            // queued nothing fails here.
            Assert.NotEqual(0, device.Answer());
        }
        // WriteHasFailed must agree with whether any setting reported WriteFailed.
        Assert.Equal(results.ContainsValue(WriteSettingResult.WriteFailed), settings.WriteHasFailed);
        return results;
    }

    [Fact]
    public void SavingReachesNotesAndTheFileOpensWithTheDeviceValuesAndNotes()
    {
        SidDocument sid = TestSid.Create("APP-1");
        var device = new DeviceStandIn(sid);
        device.Parameter(N("Speed")).WriteValue(new TextValue("250"), null, null);
        device.GetStructureParameter(N("Motor")).WriteValue(TestSid.List("1800", "m2"), null, 50);
        ILogicManagerParameter logic = device.GetLogicManagerParameter(N("Logic"));
        logic.Value = new LogicManagerValue(null, logic.Descriptor, 3, 42);
        // The writes above only reach the device's stored and read values when they are answered
        // here.
        device.Answer();
        var events = new List<string>();
        var file = new SettingsFile(sid, TempPath());
        SaveSettingsProcedure procedure = Procedure(device, file, events, true);
        int started = 0, read = 0;
        procedure.SaveStarted += count => started = count;
        procedure.SettingRead += count => read = count;

        procedure.Start();
        // Start only queues reads, so nothing is reported until Answer runs them.
        Assert.Empty(events);
        device.Answer();
        Assert.Equal(new[] { "notes" }, events);
        // All 15 settings are counted as started and as read.
        Assert.Equal(15, started);
        Assert.Equal(started, read);
        procedure.ContinueSaveWithNotes("site 4", null);
        // Saving with notes finishes inside the call, so "saved" follows at once.
        Assert.Equal(new[] { "notes", "saved" }, events);

        SettingsFile opened = SettingsFile.Open(file.FilePath);
        Assert.Equal("site 4", opened.Notes);
        Assert.Equal(15, opened.GetParameterNames().Count);
        // SpeedCopy mirrors Speed's 250, while Gain and Mode keep their initial values.
        foreach (string pair in new[] { "Speed=250", "SpeedCopy=250", "Gain=1.5", "Mode=Auto", "FlagBit2=False", "Motor.Rpm=1800", "Motor.Name=m2" })
        {
            Assert.Equal(pair.Split('=')[1], opened.Parameter(N(pair.Split('=')[0])).TextValue.ToString());
        }
        foreach (string pair in new[] { "Curve={1,2,3}", "Pair={4,5}", "TableOut={0.5,1.5}", "TableY={0,20}" })
        {
            Assert.Equal(pair.Split('=')[1], opened.GetArrayParameter(N(pair.Split('=')[0])).TextValue.ToString());
        }
        Assert.Equal("{1800,m2}", opened.GetStructureParameter(N("Motor")).TextValue.ToString());
        Assert.Equal(42, opened.GetLogicManagerParameter(N("Logic")).Value[3]);
    }

    [Fact]
    public void WithGroupsOnlyTheChosenGroupsSettingsAreSaved()
    {
        SidDocument sid = TestSid.Create("APP-1");
        sid.SupportsGroups = true;
        var device = new DeviceStandIn(sid);
        var events = new List<string>();
        var file = new SettingsFile(sid, TempPath());
        SaveSettingsProcedure procedure = Procedure(device, file, events, false);

        procedure.Start();
        // With groups supported, Start stops at "groups" before any device read.
        Assert.Equal(new[] { "groups" }, events);
        procedure.ContinueSaveWithGroups(new[] { new GroupDescriptor(N("Speed"), N("Motor")), new GroupDescriptor(N("Table"), N("Logic")) });
        device.Answer();
        procedure.ContinueSaveWithNotes("", null);

        Assert.Equal(new[] { "groups", "notes", "saved" }, events);
        Assert.Equal(new[] { "Motor", "Speed", "Table", "Logic" }, file.GetParameterNames());
        // The procedure was built with saveToFile false, so the settings stay in the file object
        // and nothing is written to disk.
        Assert.False(File.Exists(file.FilePath));
    }

    [Fact]
    public void ARefusedReadACancelAFailedSaveAndGroupsSelectingNothingEndInTheFailureCallback()
    {
        SidDocument sid = TestSid.Create("APP-1");
        var events = new List<string>();
        DeviceStandIn device;
        // Refusing the read of a basic setting or of a lookup table's index array ends the same
        // way, with PartlyRead and no "notes".
        foreach (string refused in new[] { "Gain", "TableX" })
        {
            events.Clear();
            device = new DeviceStandIn(sid);
            device.RefuseReads(refused);
            Procedure(device, new SettingsFile(sid, TempPath()), events, true).Start();
            device.Answer();
            Assert.Equal(new[] { PartlyRead }, events);
        }

        events.Clear();
        device = new DeviceStandIn(sid);
        // This path puts "x.set" under a device.set that was never created as a directory, so
        // writing the file fails and produces SaveFailed.
        SaveSettingsProcedure procedure = Procedure(device, new SettingsFile(sid, Path.Combine(TempPath(), "x.set")), events, true);
        procedure.Start();
        device.Answer();
        procedure.ContinueSaveWithNotes("", null);
        Assert.Equal(new[] { "notes", SaveFailed }, events);

        events.Clear();
        device = new DeviceStandIn(sid);
        procedure = Procedure(device, new SettingsFile(sid, TempPath()), events, true);
        procedure.Start();
        // After Cancel, answering the reads already queued adds nothing beyond the cancel message.
        procedure.Cancel("Cancelled by the user");
        device.Answer();
        Assert.Equal(new[] { "Cancelled by the user" }, events);

        events.Clear();
        procedure = Procedure(new DeviceStandIn(sid), new SettingsFile(sid, TempPath()), events, true);
        // Without any Start, groups that match no setting fail at once with NoSettings.
        procedure.ContinueSaveWithGroups(new[] { new GroupDescriptor(N("Elsewhere")) });
        Assert.Equal(new[] { NoSettings }, events);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FileValuesReachTheDeviceAndSettingsTheFileLacksAreSkipped(bool expectSaveValues)
    {
        SidDocument sid = TestSid.Create("APP-1");
        SettingsFile file = TestSid.AddEverySetting(new SettingsFile(sid, "load.set"), sid);
        Write(file, "Speed", "250");
        Write(file, "FlagBit2", "True");
        Write(file, "Motor.Rpm", "1800");
        // This replaces only element 1, so Curve goes from {1,2,3} to {1,9,3}.
        file.GetArrayParameter(N("Curve")).WriteValues(1, new[] { new TextValue("9") }, null, null);
        file.GetArrayParameter(N("Pair")).WriteValues(0, new[] { new TextValue("7"), new TextValue("8") }, null, null);
        file.GetArrayParameter(N("TableY")).WriteValues(0, new[] { new TextValue("5"), new TextValue("25") }, null, null);
        ILogicManagerParameter logic = file.GetLogicManagerParameter(N("Logic"));
        logic.Value = new LogicManagerValue(logic.Value, logic.Descriptor, 3, 42);
        // Gain is removed from the file, so it is reported as Skipped and the device keeps its
        // initial 1.5.
        file.RemoveSetting(N("Gain"));
        var device = new DeviceStandIn(sid);

        Dictionary<string, WriteSettingResult> results = Load(device, file, expectSaveValues);

        Assert.Equal(15, results.Count);
        // These derived and structure-field settings report something other than Success, yet
        // their values still arrive through their base: FlagBit2 True appears as Flags=4 and
        // Motor.Rpm as Motor={1800,m1}.
        Assert.Equal(new[] { "FlagBit2", "Gain", "Motor.Name", "Motor.Rpm", "SpeedCopy" },
            results.Where(result => result.Value != WriteSettingResult.Success).Select(result => result.Key).OrderBy(name => name));
        Assert.Equal(WriteSettingResult.Skipped, results["Gain"]);
        foreach (string pair in new[] { "Speed=250", "Gain=1.5", "Flags=4", "Motor={1800,m1}", "Curve={1,9,3}", "Pair={7,8}",
            "TableOut={0.5,1.5}", "TableY={5,25}", "Logic={0,1,2,42,4,5,6,7,8,9}" })
        {
            Assert.Equal(pair.Split('=')[1], device.Stored(pair.Split('=')[0]));
        }
    }

    [Fact]
    public void RefusedWritesFailAndAbortStopsTheWritesStillOutstanding()
    {
        SidDocument sid = TestSid.Create("APP-1");
        SettingsFile file = TestSid.AddEverySetting(new SettingsFile(sid, "load.set"), sid);
        Write(file, "Speed", "250");
        var device = new DeviceStandIn(sid);
        device.RefuseWrites("Speed");
        device.RefuseWrites("TableY");
        Dictionary<string, WriteSettingResult> results = Load(device, file);
        // The refused TableY write is reported under the table's name, "Table".
        Assert.Equal(new[] { "Speed", "Table" }, results.Where(result => result.Value == WriteSettingResult.WriteFailed).Select(result => result.Key));
        // A refused write leaves Speed at its initial stored value of 100.
        Assert.Equal("100", device.Stored("Speed"));

        device = new DeviceStandIn(sid);
        IDeviceSettings settings = device.GetSettingsForRead();
        settings.File = file;
        var reported = new List<WriteSettingResult>();
        Assert.True(settings.WriteNextSetting((result, name) => reported.Add(result)));
        // Aborting drops the writes still queued, so Answer then finds nothing to answer and no
        // refused or failed write is reported.
        settings.AbortWritingSettings();
        Assert.Equal(0, device.Answer());
        Assert.All(reported, result => Assert.Equal(WriteSettingResult.Skipped, result));
        Assert.Equal("100", device.Stored("Speed"));
    }
}
