namespace Obtanix.Utility
{
    /// <summary>
    /// The streaming context of a document being read: the format version it was saved in.
    /// </summary>
    public class DocumentSerializationContext
    {
        private readonly int _version;

        public DocumentSerializationContext(int version)
        {
            _version = version;
        }

        public int Version
        {
            get { return _version; }
        }
    }
}
