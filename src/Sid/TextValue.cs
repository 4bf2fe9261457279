/*
 * Holds either one text or a list of element values; which one is set decides how ToString, the
 * indexers and the parse methods behave. Descriptors create and check these values, and
 * ParameterDescriptor.CanParse reads them back through AsString.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Obtanix.Sid
{
    /// <summary>
    /// A value as text, or a list of element values (arrays, structures). The As* methods parse
    /// the text with the invariant culture.
    /// </summary>
    [Serializable]
    public class TextValue
    {
        private readonly string _text;
        private readonly TextValue[] _elements;

        public TextValue(string value)
        {
            _text = value;
        }

        /// <summary>
        /// Each string becomes a single-text element, so the strings "1" and "2" give a value whose
        /// text is "{1,2}".
        /// </summary>
        public TextValue(string[] values, IFormatProvider provider)
        {
            _elements = values.Select(value => new TextValue(value)).ToArray();
        }

        public TextValue(TextValue[] elements)
        {
            _elements = elements;
        }

        /// <summary>
        /// Zero both for a single text and for an empty list, so it can't tell them apart; Elements
        /// is null in the single-text form.
        /// </summary>
        public int ElementCount
        {
            get { return _elements == null ? 0 : _elements.Length; }
        }

        public TextValue[] Elements
        {
            get { return _elements; }
        }

        public TextValue this[int index]
        {
            get { return _elements[index]; }
        }

        public TextValue this[uint index]
        {
            get { return _elements[index]; }
        }

        public string AsString()
        {
            return ToString();
        }

        public bool AsBoolean()
        {
            bool result;
            // Tries "true" or "false" first, then falls back to an integer: "1" and "-3" give
            // true, "0" gives false, and other text throws from int.Parse.
            return bool.TryParse(_text, out result) ? result : AsInt() != 0;
        }

        /// <summary>
        /// Each of these parses the single text and throws for a list value, whose text is null.
        /// </summary>
        public short AsShort() { return short.Parse(_text, CultureInfo.InvariantCulture); }
        public int AsInt() { return int.Parse(_text, CultureInfo.InvariantCulture); }
        public byte AsByte() { return byte.Parse(_text, CultureInfo.InvariantCulture); }
        public ushort AsUShort() { return ushort.Parse(_text, CultureInfo.InvariantCulture); }
        public uint AsUInt() { return uint.Parse(_text, CultureInfo.InvariantCulture); }
        public float AsFloat() { return float.Parse(_text, CultureInfo.InvariantCulture); }
        public decimal AsDecimal() { return decimal.Parse(_text, NumberStyles.Float, CultureInfo.InvariantCulture); }

        /// <summary>
        /// The text, or for a list its elements' texts between braces, separated by commas.
        /// </summary>
        public override string ToString()
        {
            if (_elements == null)
            {
                return _text;
            }
            // A null element shows as empty, and nested lists nest their braces: "1", null and
            // {"2","3"} give "{1,,{2,3}}".
            return "{" + string.Join(",", _elements.Select(element => element == null ? string.Empty : element.ToString())) + "}";
        }
    }
}
