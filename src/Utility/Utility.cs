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

    /// <summary>
    /// Writes an export's header: a table of labels (column 0) and values (column 1), then text.
    /// </summary>
    public interface IExportFormatter
    {
        void RenderHeader(string fileName, string[,] headerData, string additionalText);
    }
}
