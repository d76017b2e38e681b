/*
 * Each test writes tab-separated lines to a temp file, converts them through the target that
 * TargetFileFactory returns for an extension, and checks the result as text, as parsed XML or as a
 * workbook. Init must run on the target before FileConverter.ConvertFile, and the target is
 * disposed before its file is read.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using ClosedXML.Excel;
using ELVAZO.NetworkClient.FileMaker;
using Xunit;

namespace Tests
{
    public class FileMakerTests
    {
        /// <summary>
        /// Returns the path of the converted file. With no lines given, the input is a header and
        /// two records, and the first record holds a semicolon and umlauts.
        /// </summary>
        private static string Convert(string fileType, params string[] lines)
        {
            string source = Path.GetTempFileName(), target = Path.GetTempFileName() + "." + fileType;
            File.WriteAllLines(source, lines.Length > 0 ? lines : new[] { "Nr\tName", "1\tMüller; Söhne", "22\tMeier" }, Encoding.Default);
            using (var targetFile = TargetFileFactory.GetInstance(fileType))
            {
                targetFile.Init(target, "PGLISTE001", "@A");
                FileConverter.ConvertFile(source, targetFile);
            }
            return target;
        }

        private static string Text(string file) { return File.ReadAllText(file, Encoding.GetEncoding(1252)); }

        /// <summary>
        /// txt pads each column to its widest value with no gap, so Nr is 2 wide and Name 13, the
        /// width of "Müller; Söhne". prn adds one blank between columns, csv quotes the field that
        /// holds its separator, and DAT leaves out the header row.
        /// </summary>
        [Theory]
        [InlineData("csv", "Nr;Name\r\n1;\"Müller; Söhne\"\r\n22;Meier\r\n")]
        [InlineData("txt", "NrName         \r\n1 Müller; Söhne\r\n22Meier        \r\n")]
        [InlineData("prn", "Nr Name         \r\n1  Müller; Söhne\r\n22 Meier        \r\n")]
        [InlineData("DAT", "1\tMüller; Söhne\r\n22\tMeier\r\n")]
        public void TextTypesWriteHeaderAndEveryRecord(string fileType, string expected)
        {
            // The expectations are written with CRLF and rebuilt with the platform's line end, so
            // the comparison holds on any system.
            Assert.Equal(expected.Replace("\r\n", Environment.NewLine), Text(Convert(fileType)));
        }

        [Fact]
        public void XmlHasTitlesAndColumns()
        {
            string xml = Text(Convert("xml"));
            Assert.Contains("<TITLE02>Name</TITLE02>", xml);
            Assert.Contains("<COLUMN02>Meier</COLUMN02>", xml);
            Assert.EndsWith("</PGAAGC0110>" + Environment.NewLine, xml);
            var document = new XmlDocument();
            // A second conversion with an ampersand and typographic quotes must still load as
            // well-formed XML and give the texts back unchanged.
            document.Load(Convert("xml", "Nr\tPreis & Rabatt", "1\t„5 €“"));
            Assert.Equal("Preis & Rabatt", document.SelectSingleNode("//TITLE02").InnerText);
            Assert.Equal("„5 €“", document.SelectSingleNode("//COLUMN02").InnerText);
        }

        [Fact]
        public void XlsxHasTitleRowAndRecords()
        {
            using (var workbook = new XLWorkbook(Convert("xlsx")))
            {
                var sheet = workbook.Worksheet("PGLISTE001");
                Assert.Equal("Name", sheet.Cell(1, 2).GetString());
                Assert.Equal("Müller; Söhne", sheet.Cell(2, 2).GetString());
                Assert.Equal("22", sheet.Cell(3, 1).GetString());
            }
        }

        [Fact]
        public void AccdbNeedsTheAccessEngine()
        {
            // Only some exception is required; its type is left open.
            Assert.ThrowsAny<Exception>(() => Convert("accdb"));
        }

        [Fact]
        public void UnknownTypeIsRefused()
        {
            Assert.Throws<NotSupportedException>(() => TargetFileFactory.GetInstance("pdf"));
        }
    }
}
