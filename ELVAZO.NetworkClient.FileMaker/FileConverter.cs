using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ELVAZO.NetworkClient.FileMaker
{
	public static class FileConverter
	{
		/// <summary>
		/// Reads a downloaded list as the controller writes it (the first line holds the column
		/// titles, each further line one record, columns separated by tabs) and writes it to the
		/// target file.
		/// </summary>
		public static void ConvertFile(string sourceFile, ITargetFile targetFile)
		{
			string[] lines = File.ReadAllLines(sourceFile, Encoding.Default);
			if (lines.Length == 0)
			{
				throw new InvalidDataException("Die heruntergeladene Liste hat keine Kopfzeile.");
			}
			List<HeaderInfo> header = lines[0].Split('\t').Select(x => new HeaderInfo { Title = x.Trim(), Length = x.Trim().Length }).ToList();
			List<List<string>> records = lines.Skip(1).Select(x => x.Split('\t').ToList()).ToList();
			foreach (List<string> record in records)
			{
				for (int i = 0; i < Math.Min(header.Count, record.Count); i++)
				{
					header[i].Length = Math.Max(header[i].Length, record[i].TrimEnd().Length);
				}
			}
			targetFile.WriteHeader(header);
			for (int i = 0; i < records.Count; i++)
			{
				targetFile.WriteRecord(i + 1, records[i]);
			}
			targetFile.WriteEndOfFile();
		}
	}
}
