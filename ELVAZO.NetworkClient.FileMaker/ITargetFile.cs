/*
 * Contract for writers that turn a list of column headers and rows of string values into an output
 * file.
 */
using System;
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.FileMaker
{
	public interface ITargetFile : IDisposable
	{
		void Init(string targetFile, string programmName, string listenvariante);
		void WriteHeader(List<HeaderInfo> lstColumnNames);
		void WriteRecord(int recnum, List<string> lstRowData);
		void WriteEndOfFile();
	}
}
