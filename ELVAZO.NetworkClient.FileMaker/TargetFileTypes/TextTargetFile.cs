/*
 * Shared writer for the text export formats. Init opens the target file for overwriting in code
 * page 1252. WriteHeader stores the columns for subclasses and writes the title line unless
 * WritesHeader is false. Each WriteRecord then writes one line built by the subclass's FormatLine,
 * and WriteEndOfFile flushes and closes the writer.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    /// <summary>
    /// Base of the ANSI text targets: each header and record is written as one line by FormatLine.
    /// </summary>
    public abstract class TextTargetFile : ITargetFile
    {
        private TextWriter _writer = null;

        protected List<HeaderInfo> Columns { get; private set; }

        protected virtual bool WritesHeader { get { return true; } }

        protected abstract string FormatLine(List<string> values);

        public void Init(string targetFile, string programmName, string listenvariante)
        {
            _writer = new StreamWriter(targetFile, false, Encoding.GetEncoding(1252));
        }

        public void WriteHeader(List<HeaderInfo> lstColumnNames)
        {
            // Columns is set even when no title line is written, because fixed-width subclasses
            // take their widths from it in every FormatLine call.
            Columns = lstColumnNames;
            if (WritesHeader)
            {
                _writer.WriteLine(FormatLine(lstColumnNames.ConvertAll(x => x.Title)));
            }
        }

        public void WriteRecord(int recnum, List<string> lstRowData)
        {
            _writer.WriteLine(FormatLine(lstRowData));
        }

        public void WriteEndOfFile()
        {
            _writer.Flush();
            _writer.Close();
        }

        public void Dispose()
        {
            if (_writer != null)
            {
                _writer.Dispose();
                _writer = null;
            }
        }
    }
}
