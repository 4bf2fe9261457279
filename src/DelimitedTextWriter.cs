/*
 * Writes rows of delimited text to a file or stream. Each WriteFields call turns an object array
 * into one line: fields are joined by the separator, and the row ends with the writer's NewLine. A
 * null entry is written as an empty field. Constructors that take no separator use a comma, and
 * the file constructors either append to the file or overwrite it, depending on the flag.
 */
using System;
using System.Text;
using System.IO;

namespace Obtanix.Settings
{
    public class DelimitedTextWriter : StreamWriter
    {
        char _separator;

        public DelimitedTextWriter(string filename)
            : this(filename, ',', false)
        { }

        public DelimitedTextWriter(String filename, Boolean append)
            : this(filename, ',', append)
        { }

        public DelimitedTextWriter(string filename, Encoding enc, Boolean append)
            : this(filename, enc, ',', append)
        { }

        /// <summary>
        /// With append false, StreamWriter replaces any existing file content.
        /// </summary>
        public DelimitedTextWriter(string filename, char separator, Boolean append)
            : base(filename, append)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(string filename, Encoding enc, char separator, Boolean append)
            : base(filename, append, enc)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(Stream stream)
            : this(stream, ',')
        { }

        public DelimitedTextWriter(Stream stream, char separator)
            : base(stream)
        {
            _separator = separator;
        }

        public DelimitedTextWriter(Stream stream, Encoding enc, char separator)
            : base(stream, enc)
        {
            _separator = separator;
        }

        public char Separator
        {
            get { return _separator; }
            set { _separator = value; }
        }

        public void WriteFields(Object[] content)
        {
            // An empty array writes only a line break. For example, {1, null, "a,b"} becomes
            // 1,,"a,b".
            for (int i = 0; i < content.Length; i++)
            {
                String s = content[i] != null ? content[i].ToString() : String.Empty;
                // The current Separator is read for each field, so a change made between rows
                // applies to the next row. For example, a"b becomes "a""b" and x,y becomes "x,y";
                // a field with a line break is quoted too.
                if (s.IndexOfAny(new char[] { Separator, '"', '\r', '\n' }) >= 0)
                    s = "\"" + s.Replace("\"", "\"\"") + "\"";
                Write(s);
                // No separator follows the last field, so three fields produce two separators.
                if (i < content.Length - 1)
                    Write(_separator);
            }
            Write(NewLine);
        }
    }
}
