/*
 * Describes a save dialog: a filter string, the selected filter index, a file name and a start
 * directory, on top of the Title from ScreenDialog. These are plain properties with no checks, so
 * the strings start as null and FilterIndex starts at 0.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class ScreenDialogSave : ScreenDialog
    {
        string filter;

        int filterIndex;

        string filename;

        string initialDir;

        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
            }
        }


        public int FilterIndex
        {
            get
            {
                return filterIndex;
            }
            set
            {
                filterIndex = value;
            }
        }


        public string Filename
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
            }
        }


        public string InitialDir
        {
            get
            {
                return initialDir;
            }
            set
            {
                initialDir = value;
            }
        }
    }

} 
