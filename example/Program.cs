/*
 * Builds a small pump settings file, writes it to the path given on the command line, reads it
 * back and prints its settings, then exports its header as delimited text next to it. Main first
 * builds a SidDocument with four parameter descriptors. It adds one setting per descriptor,
 * overwrites each value and saves. It then opens the saved file and lists each name with its text.
 * CsvFormatter is the export format that the opened file's header hands its data to. The exit code
 * is 2 for wrong usage, 1 for a failed save and 0 otherwise.
 */
using System;
using System.IO;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Example
{
    /// <summary>
    /// Writes an export's header as delimited text: one row per label and value, then one row per
    /// line of the text that follows.
    /// </summary>
    public class CsvFormatter : IExportFormatter
    {
        public void RenderHeader(string fileName, string[,] headerData, string additionalText)
        {
            // The using block disposes the writer when rendering ends, including when a write
            // throws.
            using (var writer = new DelimitedTextWriter(fileName))
            {
                // Dimension 1 counts the rows and dimension 0 picks label (0) or value (1); a 2×3
                // array gives three two-field rows.
                for (int row = 0; row < headerData.GetLength(1); row++)
                {
                    writer.WriteFields(new object[] { headerData[0, row], headerData[1, row] });
                }
                // Text without a newline gives one row, and an empty string gives one row with an
                // empty field; a "\r" before each "\n" stays in the field.
                foreach (string line in additionalText.Split('\n'))
                {
                    writer.WriteFields(new object[] { line });
                }
            }
        }
    }

    /// <summary>
    /// Creates a settings file for a small pump, sets its values, saves it, opens it again, prints
    /// its settings and exports its header to a .csv file beside it.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the settings file path, is accepted.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono Example.exe <settings file>");
                return 2;
            }

            var sid = new SidDocument("PUMP-2", new ApplicationIdentifier("PUMP-2", ".sid"), "Pump controller 2");
            sid.Add(new ParameterDescriptor("Speed", "P1", new IntegerDescriptor(0, 3000), new TextValue("1500")));
            sid.Add(new ParameterDescriptor("Gain", "P2", new FloatDescriptor(), new TextValue("1.5")));
            sid.Add(new ParameterDescriptor("Mode", "P3", new EnumeratedIntegerDescriptor("Off", "Auto", "Manual"), new TextValue("Auto")));
            sid.Add(new ParameterDescriptor("Label", "P4", new StringDescriptor(16), new TextValue("pump")));

            // A setting is added for each descriptor in the SID document, so each name written
            // below has a setting.
            var file = new SettingsFile(sid, args[0]);
            foreach (ParameterDescriptor descriptor in sid.ParameterDescriptors.Values)
            {
                file.AddSetting(descriptor);
            }
            // This is the three-argument overload, with no completion callback and no write lock;
            // "Manual" is one of the names given to the Mode descriptor.
            file.Parameter(new ParameterName("Speed")).WriteValue(new TextValue("1800"), null, null);
            file.Parameter(new ParameterName("Gain")).WriteValue(new TextValue("2.25"), null, null);
            file.Parameter(new ParameterName("Mode")).WriteValue(new TextValue("Manual"), null, null);
            file.Parameter(new ParameterName("Label")).WriteValue(new TextValue("north"), null, null);
            file.Notes = "Set up by the example.";

            string failure = null;
            // The failure callback stores the message in failure, which is read once Save returns;
            // with a null synchronizing object the callbacks are not marshalled to another thread.
            file.Save(() => Console.WriteLine("Saved " + args[0]), message => failure = message, null);
            if (failure != null)
            {
                Console.Error.WriteLine("Saving " + args[0] + " failed: " + failure);
                return 1;
            }

            SettingsFile opened = SettingsFile.Open(args[0]);
            Console.WriteLine("Settings in " + opened.FilePath + " (" + opened.SidSpecification + "):");
            foreach (string name in opened.GetParameterNames())
            {
                Console.WriteLine("  " + name + " = " + opened.Parameter(new ParameterName(name)).TextValue);
            }

            // Path.ChangeExtension swaps the extension, so "pump.sid" becomes "pump.csv", and a
            // path without one gets ".csv" appended.
            string csv = Path.ChangeExtension(args[0], ".csv");
            // The additional text is one line, for example "Settings: 4" when the opened file
            // lists four names.
            opened.Header.RenderHeader(csv, new CsvFormatter(), "Settings: " + opened.GetParameterNames().Count);
            Console.WriteLine("Header written to " + csv);
            return 0;
        }
    }
}
