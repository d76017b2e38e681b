/*
 * Describes one field placed on a canvas: label data, width, the current alignment with the
 * allowed alignments, settings and deletion flags, and its Row and Column position. Two derived
 * flags read that position: Column 0 marks a print mark and Row 0 marks a deleted field.
 */
using System.Collections.Generic;
using ELVAZO.NetworkClient.Model.Enums;
namespace ELVAZO.NetworkClient.Model
{

    public class ScreenCanvasField
    {
        string name;

        string description;

        int width;

        ScreenCanvasFieldAlignment alignment;

        bool hasSettingsPage;

        bool canBeDeleted;

        /// <summary>
        /// Created empty in the constructor. Nothing here checks that Alignment is one of these
        /// entries.
        /// </summary>
        List<ScreenCanvasFieldAlignment> allowedAlignments;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }


        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }


        public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }


        public ScreenCanvasFieldAlignment Alignment
        {
            get
            {
                return alignment;
            }
            set
            {
                alignment = value;
            }
        }


        public bool HasSettingsPage
        {
            get
            {
                return hasSettingsPage;
            }
            set
            {
                hasSettingsPage = value;
            }
        }


        public bool CanBeDeleted
        {
            get
            {
                return canBeDeleted;
            }
            set
            {
                canBeDeleted = value;
            }
        }


        public List<ScreenCanvasFieldAlignment> AllowedAlignments
        {
            get
            {
                return allowedAlignments;
            }
            set
            {
                allowedAlignments = value;
            }
        }

        int row;

        int column;

        public int Row
        {
            get
            {
                return row;
            }
            set
            {
                row = value;
            }
        }


        public int Column
        {
            get
            {
                return column;
            }
            set
            {
                column = value;
            }
        }

        /// <summary>
        /// Row and Column keep their default of 0 here, so a new field reads as both Deleted and
        /// IsPrintMark until a position is assigned.
        /// </summary>
        public ScreenCanvasField()
        {
            this.AllowedAlignments = new List<ScreenCanvasFieldAlignment>();
        }


        public bool IsPrintMark
        {
            get { return this.Column == 0; }
            // Setting true moves the field to Column 0. Setting false changes nothing, so the flag
            // clears only when Column is later given a non-zero value.
            set {
                if (value)
                {
                    this.Column = 0;
                }
            }
        }


        public bool Deleted
        {
            get { return this.Row == 0; }
            // Setting true zeroes both Row and Column, so a deleted field also reads IsPrintMark
            // as true. Setting false has no effect; Row must be assigned again to undo it.
            set {
                if (value)
                {
                    this.Row = 0;
                    this.Column = 0;

                }
            }
        }
    }
}
