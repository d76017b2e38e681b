using System;
using ELVAZO.NetworkClient.FileMaker.TargetFileTypes;

namespace ELVAZO.NetworkClient.FileMaker
{
	public static class TargetFileFactory
	{
		/// <summary>
		/// The target for a file type: an extension of the save dialog, xml, or DAT for the list
		/// variants @C and @D.
		/// </summary>
		public static ITargetFile GetInstance(string fileType)
		{
			switch ((fileType ?? "").ToLowerInvariant())
			{
				case "csv": return new CsvFile();
				case "txt": return new TxtFile();
				case "prn": return new PrnFile();
				case "accdb": return new AccdbFile();
				case "xlsx": return new XlsxFile();
				case "xml": return new XmlFile();
				case "dat": return new DatFile();
				default: throw new NotSupportedException(string.Format("Der Dateityp '{0}' wird nicht unterstützt.", fileType));
			}
		}
	}
}
