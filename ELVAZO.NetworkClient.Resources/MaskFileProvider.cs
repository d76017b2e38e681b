using System;
using System.Collections.Generic;
using System.IO;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Resources
{
    public static class MaskFileProvider
    {
        public static MaskFile ReadNcm(string ncmFile)
        {
            MaskFile result = null;
            // Counts the lines read so far and is put into the error message; it stays 1 while the
            // header line is being checked.
            int lineIndex = 1;

            try
            {
                using (StreamReader r = new StreamReader(ncmFile))
                {
                    string firstLine = r.ReadLine();
                    if (firstLine.Length > 13 && firstLine.StartsWith("[PG") && firstLine[11] == '/' && firstLine.EndsWith("]"))
                    {
                        result = new MaskFile();

                        // Index 1 to 10 gives "PG12345678"; Substring(12, 17 - 13) gives the 4
                        // characters "MAIN" between the slash and the closing bracket.
                        result.ProgramName = firstLine.Substring(1, 10);
                        result.MaskName = firstLine.Substring(12, firstLine.Length - 13);

                        while (!r.EndOfStream)
                        {
                            lineIndex++;
                            // Lines with no '=' or with more than one '=' split into other than
                            // two parts and are skipped without error.
                            string[] values = r.ReadLine().Split('=');
                            if (values.Length == 2)
                            {
                                result.FieldData.Add(values[0], values[1]);
                            }
                        }
                    }
                }

                if (result == null) 
                {
                    // Thrown for a header that fails the check, and wrapped by the catch below
                    // like every other error.
                    throw new Exception("Die Bildschirmmaskendatei ist ungültig.");
                }
            }
            catch (Exception ex)
            {
                // The original exception becomes InnerException; the message names only the line
                // number reached.
                throw new Exception(string.Format("Fehler beim Einlesen der Bildschirmmaskendatei, Zeile: {0}", lineIndex), ex);
            }

            return result;
        }

        /// <summary>
        /// Writes no check of its own: a program name not 10 characters long, or a value containing
        /// '=', is written as is and ReadNcm then rejects the header or skips that line.
        /// </summary>
        public static void WriteNcm(MaskFile ncm, string ncmFile)
        {
            using (StreamWriter w = new StreamWriter(ncmFile))
            {
                w.WriteLine(string.Format("[{0}/{1}]", ncm.ProgramName, ncm.MaskName));
                foreach(KeyValuePair<string, string> kvp in ncm.FieldData)
                {
                    w.WriteLine(string.Format("{0}={1}", kvp.Key, kvp.Value));
                }
            }
        }
    }
}
