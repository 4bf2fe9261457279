/*
 * Splits a dotted name into parts, and equality, hashing and text forms all work from those parts.
 * Parsing walks the text one character at a time: a single dot ends a part and a doubled dot adds
 * a literal dot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A name of one or more parts. In its text form '.' separates the parts and ".." stands for a
    /// dot inside a part, so new ParameterName(x.ToString()) equals x.
    /// </summary>
    [Serializable]
    public class ParameterName
    {
        private readonly string[] _parts;

        public ParameterName(string name)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (name[i] != '.')
                {
                    part.Append(name[i]);
                }
                else if (i + 1 < name.Length && name[i + 1] == '.')
                {
                    // A doubled dot adds one dot and skips its partner, so "a..b.c" gives the
                    // parts "a.b" and "c".
                    part.Append('.');
                    i++;
                }
                else
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
            }
            // The last part is always added, so "" gives one empty part and "a." gives "a" and "".
            parts.Add(part.ToString());
            _parts = parts.ToArray();
        }

        public ParameterName(ParameterName structureName, string fieldName)
        {
            // The field name becomes one whole part even if it contains dots; EscapedName later
            // doubles those dots.
            _parts = structureName._parts.Concat(new[] { fieldName }).ToArray();
        }

        public string EscapedName
        {
            get { return string.Join(".", _parts.Select(part => part.Replace(".", ".."))); }
        }

        public string DisplayName
        {
            // Joins the raw parts, so it can't be parsed back: the parts "a.b" and "c" show as
            // "a.b.c".
            get { return string.Join(".", _parts); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ParameterName;
            return other != null && _parts.SequenceEqual(other._parts);
        }

        public override int GetHashCode()
        {
            // Equal parts always give equal escaped text, so the hash agrees with Equals.
            return EscapedName.GetHashCode();
        }

        public override string ToString()
        {
            return EscapedName;
        }
    }
}
