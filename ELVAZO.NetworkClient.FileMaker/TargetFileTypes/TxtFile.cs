using System.Collections.Generic;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    /// <summary>
    /// Fixed length: every column is padded to its width, with no separator.
    /// </summary>
    public class TxtFile : TextTargetFile
    {
        protected virtual string Separator { get { return ""; } }

        protected override string FormatLine(List<string> values)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < Columns.Count; i++)
            {
                line.Append(i > 0 ? Separator : "").Append((i < values.Count ? values[i].TrimEnd() : "").PadExactRight(Columns[i].Length));
            }
            return line.ToString();
        }
    }
}
