/*
 * Checks two export steps: how a settings header reaches an IExportFormatter as a two-row table of
 * labels and values, and how DelimitedTextWriter quotes fields in delimited text. A recording
 * formatter captures what RenderHeader receives so the test can inspect it after the call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Obtanix.Settings;
using Obtanix.Utility;
using Xunit;

public class ExportTests
{
    /// <summary>
    /// Keeps only the arguments of the latest call, because each call overwrites the earlier ones.
    /// </summary>
    private class RecordingFormatter : IExportFormatter
    {
        public string FileName;
        public string[,] HeaderData;
        public string AdditionalText;

        public void RenderHeader(string fileName, string[,] headerData, string additionalText)
        {
            FileName = fileName;
            HeaderData = headerData;
            AdditionalText = additionalText;
        }
    }

    [Fact]
    public void RenderHeaderHandsTheFormatterLabelsAndValuesThenNotesBeforeTheText()
    {
        var file = new SettingsFile(TestSid.Create("APP-1"), "export.set") { Notes = "checked" };
        var formatter = new RecordingFormatter();
        file.Header.RenderHeader("header.csv", formatter, "rows follow");

        Assert.Equal("header.csv", formatter.FileName);
        // Row 0 holds the labels and row 1 the values, with three columns each, so the array is 2
        // by 3.
        Assert.Equal(new[] { 2, 3 }, new[] { formatter.HeaderData.GetLength(0), formatter.HeaderData.GetLength(1) });
        Assert.Equal(new[] { "Date:", "Application:", "SID File Name:" },
            new[] { formatter.HeaderData[0, 0], formatter.HeaderData[0, 1], formatter.HeaderData[0, 2] });
        DateTime date = DateTime.Parse(formatter.HeaderData[1, 0], CultureInfo.CurrentCulture);
        // The date is the time of rendering, so the test only checks that it falls within a minute
        // of now.
        Assert.True(Math.Abs((DateTime.Now - date).TotalMinutes) < 1);
        Assert.Equal("Pump APP-1", formatter.HeaderData[1, 1]);
        Assert.Equal("APP-1.sid", formatter.HeaderData[1, 2]);
        // The notes come first, then a blank line, then the caller's text.
        Assert.Equal("checked\n\nrows follow", formatter.AdditionalText);
    }

    [Fact]
    public void DelimitedTextWriterQuotesSeparatorsQuotesAndLineBreaksWritesNullEmptyAndSwitchesSeparatorByRow()
    {
        var stream = new MemoryStream();
        var writer = new DelimitedTextWriter(stream) { NewLine = "\n" };
        writer.WriteFields(new object[] { "x,y", "a\"b", null, 3 });
        writer.Separator = ';';
        writer.WriteFields(new object[] { "x,y", "p;q", "l1\nl2" });
        writer.Flush();

        // A separator change affects only later rows: "x,y" is quoted in the first row but written
        // bare once ';' is the separator. Null becomes an empty field, and the embedded quote is
        // doubled.
        Assert.Equal("\"x,y\",\"a\"\"b\",,3\nx,y;\"p;q\";\"l1\nl2\"\n", Encoding.UTF8.GetString(stream.ToArray()));
    }
}
