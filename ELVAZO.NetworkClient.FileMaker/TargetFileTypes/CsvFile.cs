using System.Collections.Generic;
using System.Linq;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    /// <summary>
    /// Values separated by semicolons; a value holding a semicolon or quote is quoted.
    /// </summary>
    public class CsvFile : TextTargetFile
    {
        protected override string FormatLine(List<string> values)
        {
            return string.Join(";", values.Select(x => x.Trim()).Select(x => x.Contains(";") || x.Contains("\"") ? "\"" + x.Replace("\"", "\"\"") + "\"" : x));
        }
    }
}
