/*
 * Holds the field contents of one mask, together with the program and mask names that identify it.
 * FieldData maps string keys to string values: Add with an existing key throws, while assigning
 * through the indexer overwrites.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ELVAZO.NetworkClient.Model
{
    public class MaskFile
    {
        string programName;

        string maskName;

        Dictionary<string, string> fieldData;

        public string ProgramName
        {
            get
            {
                return programName;
            }
            set
            {
                programName = value;
            }
        }


        public string MaskName
        {
            get
            {
                return maskName;
            }
            set
            {
                maskName = value;
            }
        }


        public Dictionary<string, string> FieldData
        {
            get
            {
                return fieldData;
            }
            set
            {
                fieldData = value;
            }
        }

        /// <summary>
        /// Starts with an empty map so callers can add entries at once. The public setter can still
        /// replace the map with null.
        /// </summary>
        public MaskFile()
        {
            this.FieldData = new Dictionary<string, string>();
        }


    }
}
