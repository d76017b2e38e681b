/*
 * Writes a table as a windows-1252 XML document whose inline DTD is built from the column count.
 * Init opens the file. WriteHeader emits the prolog, the DTD, the root start tag, the layout and
 * one title per column. WriteRecord emits one RECORD per row, and WriteEndOfFile closes the root
 * and the writer. All of them share _writer, so Init has to run first and WriteEndOfFile last.
 */
using System.IO;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    public class XmlFile : ITargetFile
    {
        /// <summary>
        /// Null until Init runs, and every other write method uses it without a null check.
        /// </summary>
        private TextWriter _writer = null;

        /// <summary>
        /// Serves as both the DOCTYPE name and the root element name, so the two always match.
        /// </summary>
        private const string CInpgm = "PGAAGC0110";

        public void Init(string targetFile, string programmName, string listenvariante)
        {
            // Append is false, so an existing file is overwritten; code page 1252 matches the
            // encoding named in the XML declaration.
            _writer = new StreamWriter(targetFile, false, Encoding.GetEncoding(1252));
        }

        public void WriteHeader(System.Collections.Generic.List<HeaderInfo> lstColumnNames)
        {
            string xmlLine;
            string layout = "SO";
            string fieldname;
            _writer.WriteLine(@"<?xml version=""1.0"" encoding=""windows-1252""?>");
            _writer.WriteLine("<!DOCTYPE " + CInpgm + " [");
            _writer.WriteLine("<!ELEMENT " + CInpgm + " (LAYOUT, HEADER, RECORD*)>");
            _writer.WriteLine("<!ELEMENT LAYOUT (#PCDATA)>");
            xmlLine = "<!ELEMENT HEADER (";

            // Builds the HEADER content model as a comma-separated sequence, e.g. three columns
            // give "(TITLE01, TITLE02, TITLE03)".
            for (int i = 0; i < lstColumnNames.Count; i++)
            {
                // PadLeft only widens to two digits: 1 becomes "01", 12 stays "12", and 100 stays
                // "100".
                fieldname = "TITLE" + (i + 1).ToString().PadLeft(2, '0');
                if (i == 0) xmlLine += fieldname;
                else xmlLine = xmlLine + ", " + fieldname;
            }
            xmlLine += ")>";
            _writer.WriteLine(xmlLine);
            for (int i = 0; i < lstColumnNames.Count; i++)
            {
                fieldname = "TITLE" + (i + 1).ToString().PadLeft(2, '0');
                _writer.WriteLine("<!ELEMENT " + fieldname + " (#PCDATA)>");
            }

            xmlLine = "<!ELEMENT RECORD (";
            for (int i = 0; i < lstColumnNames.Count; i++)
            {
                // Each COLUMN is declared optional with "?" because WriteRecord leaves out blank
                // values.
                fieldname = "COLUMN" + (i + 1).ToString().PadLeft(2, '0') + "?";
                if (i == 0) xmlLine += fieldname;
                else xmlLine = xmlLine + ", " + fieldname;
            }
            xmlLine += ")>";
            _writer.WriteLine(xmlLine);
            for (int i = 0; i < lstColumnNames.Count; i++)
            {
                fieldname = "COLUMN" + (i + 1).ToString().PadLeft(2, '0');
                _writer.WriteLine("<!ELEMENT " + fieldname + " (#PCDATA)>");
            }
            _writer.WriteLine("]>");
            _writer.WriteLine("<" + CInpgm + ">");
            _writer.WriteLine("<LAYOUT>" + layout + "</LAYOUT>");

            _writer.WriteLine("<HEADER>");

            for (int i = 0; i < lstColumnNames.Count; i++)
            {
                _writer.WriteLine("<TITLE" + (i + 1).ToString().PadLeft(2, '0') + ">" + ReplaceCharacters(lstColumnNames[i].Title) +
                                  "</TITLE" + (i + 1).ToString().PadLeft(2, '0') + ">");
            }
            _writer.WriteLine("</HEADER>");
        }
        public void WriteRecord(int recnum, System.Collections.Generic.List<string> lstRowData)
        {
            string xmlLine = null;
            int column = 1;

            _writer.WriteLine("<RECORD>");
            for (int i = 0; i < lstRowData.Count; i++)
            {
                column = i + 1;
                xmlLine = ReplaceCharacters(lstRowData[i]);
                // Blank or whitespace-only values produce no element, so a RECORD can skip
                // numbers, e.g. COLUMN01 then COLUMN03.
                if (xmlLine.Trim() != "")
                {
                    xmlLine = "<COLUMN" + column.ToString().PadLeft(2, '0') + ">" +
                              xmlLine + "</COLUMN" + column.ToString().PadLeft(2, '0') + ">";
                    _writer.WriteLine(xmlLine);
                }
            }
            _writer.WriteLine("</RECORD>");
        }

        private string ReplaceCharacters(string value)
        {
            // Ampersands are replaced first; otherwise the "&" in the entities inserted below
            // would become "&amp;" as well.
            value = value.Replace("&", "&amp;");
            value = value.Replace("<", "&lt;");
            value = value.Replace(">", "&gt;");
            value = value.Replace("\"", "&quot;");
            // Trimming runs after escaping, and a null value throws at the first Replace.
            value = value.TrimStart();
            value = value.TrimEnd();
            return value;
        }

        public void WriteEndOfFile()
        {
            _writer.WriteLine("</" + CInpgm + ">");
            // Close also closes the underlying file; Dispose can still run afterwards.
            _writer.Flush();
            _writer.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path frees the writer, and nulling it makes a repeated call do
        /// nothing.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_writer != null)
                {
                    _writer.Dispose();
                    _writer = null;
                }
            }
        }
    }
}
