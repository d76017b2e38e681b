/*
 * Exports a list into a new Access database file. Init creates the file through the ADOX catalog
 * it finds by COM ProgID, picks the table name and opens an OleDb connection. WriteHeader creates
 * the table and stores the column count, which every later INSERT depends on. The calls must
 * therefore come in the order Init, WriteHeader, the WriteRecord calls, then WriteEndOfFile;
 * Dispose releases the connection.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Reflection;

namespace ELVAZO.NetworkClient.FileMaker.TargetFileTypes
{
    /// <summary>
    /// An Access database with one table: ADOX creates the file, OleDb creates the table (one text
    /// column per title) and inserts one row per record. Both need the Access engine (ACE).
    /// </summary>
    public class AccdbFile : ITargetFile
    {
        private const string CProvider = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=";
        private OleDbConnection _connection = null;
        private string _table = null;
        private int _columns = 0;

        public void Init(string targetFile, string programmName, string listenvariante)
        {
            Type catalogType = Type.GetTypeFromProgID("ADOX.Catalog");
            // A null type means no ADOX catalog is registered, so the database file could not be
            // created.
            if (catalogType == null)
            {
                throw new NotSupportedException("Für den Export nach Access muss die Access Database Engine installiert sein.");
            }
            object catalog = Activator.CreateInstance(catalogType);
            catalogType.InvokeMember("Create", BindingFlags.InvokeMethod, null, catalog, new object[] { CProvider + targetFile });
            // When the program name is null or empty, the table is named Liste.
            _table = string.IsNullOrEmpty(programmName) ? "Liste" : programmName;
            _connection = new OleDbConnection(CProvider + targetFile);
            _connection.Open();
        }

        public void WriteHeader(List<HeaderInfo> lstColumnNames)
        {
            _columns = lstColumnNames.Count;
            // A blank title becomes Spalte plus its 1-based position: for example, an empty third
            // title gives [Spalte3] TEXT(255).
            string columns = string.Join(", ", lstColumnNames.Select((x, i) => "[" + (x.Title.Length > 0 ? x.Title : "Spalte" + (i + 1)) + "] TEXT(255)"));
            using (OleDbCommand command = new OleDbCommand("CREATE TABLE [" + _table + "] (" + columns + ")", _connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public void WriteRecord(int recnum, List<string> lstRowData)
        {
            using (OleDbCommand command = new OleDbCommand("INSERT INTO [" + _table + "] VALUES (" + string.Join(", ", Enumerable.Repeat("?", _columns)) + ")", _connection))
            {
                // There is one parameter per header column. Missing values are filled with empty
                // strings, and values past the column count are dropped.
                for (int i = 0; i < _columns; i++)
                {
                    command.Parameters.AddWithValue("p" + i, i < lstRowData.Count ? lstRowData[i].Trim() : "");
                }
                command.ExecuteNonQuery();
            }
        }

        public void WriteEndOfFile()
        {
            _connection.Close();
        }

        public void Dispose()
        {
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }
    }
}
