using System;

namespace Obtanix.Sid
{
    /// <summary>
    /// Identifies the SID file a settings file was made for: its identifier and file extension.
    /// </summary>
    [Serializable]
    public class ApplicationIdentifier
    {
        private readonly string _identifier;
        private readonly string _extension;

        public ApplicationIdentifier()
            : this(string.Empty, string.Empty)
        {
        }

        public ApplicationIdentifier(string identifier, string extension)
        {
            _identifier = identifier;
            _extension = extension;
        }

        public string Identifier
        {
            get { return _identifier; }
        }

        public string AsFilename
        {
            get { return _identifier + _extension; }
        }

        public override string ToString()
        {
            return AsFilename;
        }
    }
}
