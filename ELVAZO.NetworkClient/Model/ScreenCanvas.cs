/*
 * Describes an input area of a screen as a grid of Rows by Columns holding a list of fields, with
 * an editable flag and an error text. The fields are ScreenCanvasField objects kept in Fields,
 * apart from the Elements list inherited from ScreenElement.
 */
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenCanvas : ScreenElement
    {
        int rows;

        int columns;

        bool editable;

        string errorText;

        List<ScreenCanvasField> fields;

        public int Rows
        {
            get
            {
                return rows;
            }
            set
            {
                rows = value;
            }
        }


        public int Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
            }
        }


        public bool Editable
        {
            get
            {
                return editable;
            }
            set
            {
                editable = value;
            }
        }


        public string ErrorText
        {
            get
            {
                return errorText;
            }
            set
            {
                errorText = value;
            }
        }


        public List<ScreenCanvasField> Fields
        {
            get
            {
                return fields;
            }
            set
            {
                fields = value;
            }
        }

        /// <summary>
        /// Starts with an empty field list. Containable is not set here, so a canvas keeps the bool
        /// default of false.
        /// </summary>
        public ScreenCanvas()
        {
            this.Fields = new List<ScreenCanvasField>();
        }
    }
}
