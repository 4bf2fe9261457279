using System.Globalization;
using System.Text;

namespace Obtanix.Sid
{
    /// <summary>
    /// Makes any text safe as a file name on every platform: a character that a file name can't
    /// hold, and the escape character itself, become '%' and two hexadecimal digits.
    /// </summary>
    public static class FilenameStringConverter
    {
        private const string Unsafe = "%\\/:*?\"<>|";

        public static string Encode(string text)
        {
            var result = new StringBuilder();
            foreach (char c in text)
            {
                if (c < ' ' || Unsafe.IndexOf(c) >= 0)
                {
                    result.Append('%').Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
