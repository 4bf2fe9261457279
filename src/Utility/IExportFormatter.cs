namespace Obtanix.Utility
{
    /// <summary>
    /// Writes an export's header: a table of labels (column 0) and values (column 1), then text.
    /// </summary>
    public interface IExportFormatter
    {
        void RenderHeader(string fileName, string[,] headerData, string additionalText);
    }
}
