/*
 * Builds an Excel workbook in memory with ClosedXML and writes it to disk only in WriteEndOfFile.
 * Init stores the path and adds one sheet named after the program, or Liste when the name is
 * empty. WriteHeader fills row 1, and each record goes to row recnum + 1, so record 1 lands in row
 * 2.
 */
using System.Collections.Generic;
using ClosedXML.Excel;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    /// <summary>
    /// An Excel workbook with one sheet: the titles in the first row, one row per record.
    /// </summary>
    public class XlsxFile : ITargetFile
    {
        private XLWorkbook _workbook = null;
        private IXLWorksheet _sheet = null;
        private string _targetFile = null;

        public void Init(string targetFile, string programmName, string listenvariante)
        {
            _targetFile = targetFile;
            _workbook = new XLWorkbook();
            _sheet = _workbook.Worksheets.Add(string.IsNullOrEmpty(programmName) ? "Liste" : programmName);
        }

        public void WriteHeader(List<HeaderInfo> lstColumnNames)
        {
            for (int i = 0; i < lstColumnNames.Count; i++)
            {
                _sheet.Cell(1, i + 1).Value = lstColumnNames[i].Title;
            }
        }

        public void WriteRecord(int recnum, List<string> lstRowData)
        {
            for (int i = 0; i < lstRowData.Count; i++)
            {
                // Values are trimmed on both sides, and a record wider than the header still fills
                // all of its cells.
                _sheet.Cell(recnum + 1, i + 1).Value = lstRowData[i].Trim();
            }
        }

        public void WriteEndOfFile()
        {
            _workbook.SaveAs(_targetFile);
        }

        public void Dispose()
        {
            if (_workbook != null)
            {
                _workbook.Dispose();
                _workbook = null;
            }
        }
    }
}
