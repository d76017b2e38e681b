/*
 * Groups three strings for one request: ProgrammName, Listenvariante and Zieldatei. Each is a
 * plain read/write property over a private field with no validation, trimming or default. All
 * three stay null until set, so callers must check for null or empty themselves.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class FileDownloadParameter
    {
        string programmName;

        string listenvariante;

        string zieldatei;

        public string ProgrammName
        {
            get
            {
                return programmName;
            }
            set
            {
                programmName = value;
            }
        }


        public string Listenvariante
        {
            get
            {
                return listenvariante;
            }
            set
            {
                listenvariante = value;
            }
        }


        public string Zieldatei
        {
            get
            {
                return zieldatei;
            }
            set
            {
                zieldatei = value;
            }
        }
    }
}
