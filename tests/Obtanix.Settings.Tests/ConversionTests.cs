/*
 * Tests ConvertSettingsProcedure with the two test plug-in assemblies, which are copied once into
 * a "conversion" directory under set file names. Each source file comes from TestSid with every
 * setting plus an "Extra" one. Start runs the procedure only as far as its first report, while
 * Convert runs it to the end and blocks on a reset event that its finished or failed callback
 * sets. The test object is passed in as dispatcher, editor and message sink, so plug-in messages
 * collect in _messages and editor calls record the descriptors they were given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.SettingsConversion;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Xunit;

/// <summary>
/// Converts settings files through the plug-ins of tests/plugins, copied under the names the
/// builder looks for. The test is the dispatcher (it runs each delegate at once on the calling
/// thread), the settings editor and the user messages.
/// </summary>
public class ConversionTests : ISynchronizeInvoke, ISettingsEditor, IUserMessages
{
    /// <summary>
    /// The static initializer runs CopyPlugins once for the type, and every test shares the
    /// resulting directory.
    /// </summary>
    private static readonly string Plugins = CopyPlugins();
    /// <summary>
    /// Convert's callbacks set this on success and on failure, and the editor's call-back loop
    /// polls it to stop calling back once the conversion has ended.
    /// </summary>
    private readonly ManualResetEvent _done = new ManualResetEvent(false);
    private readonly List<string> _messages = new List<string>();
    private IList<IParameterDescriptor> _edited;
    /// <summary>
    /// Convert never clears this, so after a failure it keeps whatever an earlier successful
    /// Convert in the same test left, or null if there was none.
    /// </summary>
    private SettingsFile _converted;
    private string _failure;

    private static string CopyPlugins()
    {
        string directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "conversion");
        Directory.CreateDirectory(directory);
        // Overwriting is allowed, so copying again over files left by an earlier run in the same
        // output directory does not throw.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugin1.dll"), Path.Combine(directory, "PUMP%2F1.dll"), true);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugin2.dll"), Path.Combine(directory, "PUMP%2F2.dll"), true);
        return directory;
    }

    private static ParameterName N(string name)
    {
        return new ParameterName(name);
    }

    /// <summary>
    /// A file of every setting, and one more that no target SID has.
    /// </summary>
    private static SettingsFile Source(string specification)
    {
        SidDocument sid = TestSid.Create(specification);
        // Only the source SID has this descriptor, and the version-2 test checks that the name is
        // gone after conversion.
        sid.Add(new ParameterDescriptor("Extra", "P9", new IntegerDescriptor(0, 9), new TextValue("1")));
        SettingsFile file = TestSid.AddEverySetting(new SettingsFile(sid, "source.set"), sid);
        file.Notes = "pump";
        return file;
    }

    /// <summary>
    /// Every handler assigns the same local, so the result is whichever report fired last during
    /// Start. It is "unchanged" when the completion callback got back the very file passed in, and
    /// null if nothing fired.
    /// </summary>
    private string Start(SettingsFile file, ISidDocument target)
    {
        string outcome = null;
        var procedure = new ConvertSettingsProcedure(file, Plugins, this, target,
            converted => outcome = converted == file ? "unchanged" : "converted", failure => outcome = failure, this);
        procedure.ReadyToConvert += message => outcome = message;
        procedure.SpecificationMismatch += message => outcome = message;
        procedure.Start();
        return outcome;
    }

    private SettingsFile Convert(SettingsFile file, ISidDocument target)
    {
        var procedure = new ConvertSettingsProcedure(file, Plugins, this, target,
            converted => { _converted = converted; _done.Set(); }, failure => { _failure = failure; _done.Set(); }, this);
        // The event is reset before starting because the version-2 test converts twice, and a set
        // left from the first run would end the wait at once.
        _done.Reset();
        procedure.Start();
        procedure.ConvertSettings(this);
        // The test fails if neither callback arrives within 10 seconds.
        Assert.True(_done.WaitOne(10000));
        return _converted;
    }

    [Fact]
    public void StartConvertsACompatibleFileAtOnceOtherwiseNeedsAPluginThatAcceptsTheFileAndFailsOnce()
    {
        SidDocument target = TestSid.Create("PUMP/2");
        Assert.Equal("unchanged", Start(Source("PUMP/2"), target));
        Assert.Equal("Converting a settings file from PUMP-0 to PUMP/2", Start(Source("PUMP-0"), target));
        Assert.Equal("The settings file is not strictly compatible with the device's application.", Start(Source("PUMP-0"), TestSid.Create("PUMP/3")));
        target.EnforceStrictSettingsConversion = true;
        Assert.StartsWith("This settings file could not be converted", Start(Source("OLD"), target));
        SettingsFile partial = Source("PUMP-0");
        partial.Header.IsPartial = true;
        Assert.StartsWith("This settings file cannot be converted because it is a partial", Start(partial, target));
        int failures = 0;
        var procedure = new ConvertSettingsProcedure(Source("OLD"), Plugins, this, target, null, failure => failures++, this);
        procedure.Start();
        // The second Cancel must not report again: the failure count stays at 1.
        procedure.Cancel("stop");
        procedure.Cancel("stop");
        Assert.Equal(1, failures);
    }

    [Fact]
    public void Version2PluginWritesIntoTheTargetWhatItReadFromTheSource()
    {
        SettingsFile source = Source("PUMP-0");
        source.Parameter(N("Speed")).WriteValue(new TextValue("150"), null, null);
        source.Parameter(N("Flags")).WriteValue(new TextValue("1"), null, null);
        SettingsFile converted = Convert(source, TestSid.Create("PUMP/2"));

        Assert.Equal("PUMP/2", converted.SidSpecification);
        // From the asserts, Speed 150 comes out as 300, copied into SpeedCopy, and Flags 1 becomes
        // 5.
        Assert.Equal("300 300 5", converted.Parameter(N("Speed")).TextValue + " " + converted.Parameter(N("SpeedCopy")).TextValue + " " + converted.Parameter(N("Flags")).TextValue);
        Assert.Equal("{2,4,6}", converted.GetArrayParameter(N("Curve")).TextValue.ToString());
        Assert.Equal("{3000,m1}", converted.GetStructureParameter(N("Motor")).TextValue.ToString());
        LookupTableParameter table = converted.GetTableParameter(N("Table"));
        Assert.Equal("{1,3} {0,20} {0,40}", string.Join(" ", new[] { table.OutputArray }.Concat(table.IndexArrays).Select(array => array.TextValue)));
        Assert.Equal(6, converted.GetLogicManagerParameter(N("Logic")).Value[1]);
        Assert.Equal("pump converted", converted.Notes);
        // Both name lists are sorted, so only the set of names is compared, with "Extra" taken out
        // of the source's list.
        Assert.Equal(source.GetParameterNames().Where(name => name != "Extra").OrderBy(name => name), converted.GetParameterNames().OrderBy(name => name));
        Assert.Equal(new[] { "doubled" }, _messages);
        // Converting the result on to PUMP/1 turns SpeedCopy 300 into 600.
        Assert.Equal("600", Convert(converted, TestSid.Create("PUMP/1")).Parameter(N("SpeedCopy")).TextValue.ToString());
    }

    [Fact]
    public void Version1PluginReadsTypedValuesAndSetsThemInTheTarget()
    {
        SettingsFile converted = Convert(Source("PUMP-0"), TestSid.Create("PUMP/1"));
        string[] expected = { "Speed=200", "Gain=3", "Enabled=False", "Label=pump-1", "Mode=Manual" };
        // Each expected "name=value" is rebuilt from its name and the converted value, so one
        // comparison checks all five settings in order.
        Assert.Equal(expected, expected.Select(pair => pair.Split('=')[0]).Select(name => name + "=" + converted.Parameter(N(name)).TextValue));
    }

    [Fact]
    public void EditSettingsOpensTheEditorAndTheConversionGoesOnWhenItCallsBack()
    {
        SidDocument target = TestSid.Create("PUMP/2");
        SettingsFile converted = Convert(Source("EDIT"), target);
        Assert.Same(TestSid.Descriptor(target, "Speed"), _edited.Single());
        Assert.Equal("edited 700", converted.Notes);
    }

    [Fact]
    public void PluginThatThrowsEndsInTheFailureCallback()
    {
        Assert.Null(Convert(Source("BAD"), TestSid.Create("PUMP/2")));
        Assert.StartsWith("Settings file could not be converted.", _failure);
    }

    /// <summary>
    /// It writes 700 into the first descriptor's setting, and the notes later read "edited 700".
    /// The loop then calls back every 10 ms at most 500 times, about five seconds, stopping once
    /// _done is set.
    /// </summary>
    void ISettingsEditor.EditSettings(SettingsFile settings, IList<IParameterDescriptor> descriptors, Action editSettingsFinished)
    {
        _edited = descriptors;
        settings.Parameter(descriptors[0].Name).WriteValue(new TextValue("700"), null, null);
        // The conversion thread waits for the call back only after this returns: call back until it ends.
        ThreadPool.QueueUserWorkItem(state =>
        {
            for (int i = 0; i < 500 && !_done.WaitOne(10); i++)
            {
                editSettingsFinished();
            }
        });
    }

    /// <summary>
    /// Returning false lets callers run delegates directly on their own thread.
    /// </summary>
    public bool InvokeRequired
    {
        get { return false; }
    }

    /// <summary>
    /// The delegate runs at once and its result is wrapped in a completed task, so EndInvoke only
    /// accepts results from this BeginInvoke.
    /// </summary>
    public IAsyncResult BeginInvoke(Delegate method, object[] args)
    {
        return Task.FromResult(Invoke(method, args));
    }

    public object EndInvoke(IAsyncResult result)
    {
        return ((Task<object>)result).Result;
    }

    public object Invoke(Delegate method, object[] args)
    {
        return method.DynamicInvoke(args);
    }

    /// <summary>
    /// Errors, warnings and information all go into one list, and the version-2 test expects
    /// exactly the single message "doubled".
    /// </summary>
    void IUserMessages.AddError(string error)
    {
        _messages.Add(error);
    }

    void IUserMessages.AddWarning(string warning)
    {
        _messages.Add(warning);
    }

    void IUserMessages.AddInformation(string information)
    {
        _messages.Add(information);
    }
}
