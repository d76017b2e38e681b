using System.Collections.Generic;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    /// <summary>
    /// The records of the list variants @C and @D as they were received, without a header.
    /// </summary>
    public class DatFile : TextTargetFile
    {
        protected override bool WritesHeader { get { return false; } }

        protected override string FormatLine(List<string> values)
        {
            return string.Join("\t", values);
        }
    }
}
