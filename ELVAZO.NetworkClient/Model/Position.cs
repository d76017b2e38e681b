/*
 * Models a field's place on a screen grid in letter-and-number notation: the letter gives the
 * column ('A' is 0) and the number gives the 1-based row, so "C5" becomes Column 2, Row 4. A
 * leading '*', '%', '&' or '#' instead attaches the field to a named reference field. A bare '%'
 * or '#' anchors it to the right or bottom window edge. Parse turns text into a Position, and the
 * PositionStart and PositionEnd properties wrap Parse and the two formatters. ToString writes
 * "start-end" when the field covers more than one cell.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace ELVAZO.NetworkClient.Model
{
	public class Position
	{
		#region Properties
		private Enums.FieldAttachmentBehaviour _fieldAttachmentBehaviour;
		public Enums.FieldAttachmentBehaviour FieldAttachmentBehaviour
		{
			get { return _fieldAttachmentBehaviour; }
			set { _fieldAttachmentBehaviour = value; }
		}
		private Enums.ScreenAnchor _screenAnchor;
		public Enums.ScreenAnchor ScreenAnchor
		{
			get { return _screenAnchor; }
			set { _screenAnchor = value; }
		}

		private int _row;
		public int Row
		{
			get { return _row; }
			set { _row = value; }
		}
		private int _column;
		public int Column
		{
			get { return _column; }
			set { _column = value; }
		}
		private int _width;
		public int Width
		{
			get { return _width; }
			set { _width = value; }
		}
		private int _height;
		public int Height
		{
			get { return _height; }
			set { _height = value; }
		}

		/// <summary>
		/// For attached positions, this holds the text after the leading sign.
		/// </summary>
		private string _referenzFeld;
		public string ReferenzFeld
		{
			get { return _referenzFeld; }
			set { _referenzFeld = value; }
		}

		private bool _withoutBorders;
		public bool WithoutBorders
		{
			get { return _withoutBorders; }
			set { _withoutBorders = value; }
		}

		private Size _proposedContainerSize;
		public Size ProposedContainerSize
		{
			get { return _proposedContainerSize; }
			set { _proposedContainerSize = value; }
		}

		#endregion

		#region Public Interface
		/// <summary>
		/// The setter takes the place, behaviour, reference and anchor from the parsed text but
		/// leaves Width and Height alone. It needs non-empty text, because Parse returns null for
		/// null or empty input.
		/// </summary>
		public string PositionStart
		{
			get
			{	return GetFormattedPosition(this);}
			set
			{
				Position pos = Position.Parse(value);
				Row = pos.Row;
				Column = pos.Column;
				this.FieldAttachmentBehaviour = pos.FieldAttachmentBehaviour;
				this.ReferenzFeld = pos.ReferenzFeld;
				this.ScreenAnchor = pos.ScreenAnchor;
			}
		}

		/// <summary>
		/// Only a normal end cell changes the size. With start "B2" (Column 1, Row 1) and end "D5"
		/// (Column 3, Row 4), Width becomes 3 and Height becomes 4. An attached end is ignored. Set
		/// the start first.
		/// </summary>
		public string PositionEnd
		{
			get
			{	return GetFormattedEndPosition(this);}
			set
			{
				Position pos = Position.Parse(value);
				if (pos.FieldAttachmentBehaviour == Enums.FieldAttachmentBehaviour.Normal)
				{
					Width = pos.Column - Column + 1;
					Height = pos.Row - Row + 1;
				}
			}
		}

		private Position()
		{
			Width = 0;
			Height = 0;
		}

		public Position(string position): this()
		{
			PositionStart = position;
		}

		/// <summary>
		/// An empty end leaves Width and Height at 0, so the position covers a single cell.
		/// </summary>
		public Position(string positionStart, string positionEnd): this(positionStart)
		{
			if(!String.IsNullOrEmpty(positionEnd))
			{
				PositionEnd = positionEnd;
			}
		}

		public Position(int row, int column) : this()
		{
			this.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.Normal;
			Row = row;
			Column = column;
		}

		public Position(int row, int column, int width, int height)
		{
			this.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.Normal;
			Row = row;
			Column = column;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Anchors the position to a window edge with no reference field.
		/// </summary>
		public Position(Enums.ScreenAnchor containerAnchor)
			: this()
		{
			this.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.WindowSized;
			this.ScreenAnchor = containerAnchor;
		}

		public Position(Enums.FieldAttachmentBehaviour fieldBehaviour, string referenzFeld)
			: this()
		{
			this.FieldAttachmentBehaviour = fieldBehaviour;
			this.ReferenzFeld = referenzFeld;
		}
		/// <summary>
		/// A width and height of 0 or 1 both count as a single cell.
		/// </summary>
		public bool IsBiggerThanOneField()
		{
			if (this.Height > 1 || this.Width > 1)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A normal position gives the letter 'A' + Column followed by Row + 1, so Column 2, Row 4
		/// becomes "C5". Parse subtracts 'A' to reverse the letter. The four attachment kinds give
		/// their sign followed by the reference field; a window-anchored position gives a bare '%'
		/// (right edge) or '#' (bottom edge).
		/// </summary>
		private static string GetFormattedPosition(Position position)
		{
			char firstLetter = ' ';
			switch (position.FieldAttachmentBehaviour)
			{
				case Enums.FieldAttachmentBehaviour.RechtsOhneAbstand:
					firstLetter = '*';
					break;
				case Enums.FieldAttachmentBehaviour.RechtsMitAbstand:
					firstLetter = '%';
					break;
				case Enums.FieldAttachmentBehaviour.UntenMitTextwechselUeberschrift:
					firstLetter = '&';
					break;
				case Enums.FieldAttachmentBehaviour.UntenOhneTextwechselUeberschrift:
					firstLetter = '#';
					break;
				case Enums.FieldAttachmentBehaviour.WindowSized:
					firstLetter = position.ScreenAnchor == Enums.ScreenAnchor.Right ? '%' : '#';
					break;
				default:
					firstLetter = (char)(position.Column + 'A');
					break;
			}

			if (position.FieldAttachmentBehaviour == Enums.FieldAttachmentBehaviour.Normal)
			{
				return String.Format(CultureInfo.InvariantCulture, "{0}{1}",firstLetter, (position.Row  + 1));				
			}
			else
			{
				return String.Format(CultureInfo.InvariantCulture, "{0}{1}",firstLetter, (position.ReferenzFeld));				
			}
		}

		/// <summary>
		/// Gives the last cell covered. Column 1, Width 3 gives letter 'D'. Row 1, Height 4 gives
		/// row number 1 + 4 = 5, which is the 1-based number of the last row. The result is "D5".
		/// </summary>
		private static string GetFormattedEndPosition(Position position)
		{
			if (position.FieldAttachmentBehaviour == Enums.FieldAttachmentBehaviour.Normal)
			{
				char firstLetter = (char)(position.Column + position.Width - 1 + 'A');
				int number = position.Row + position.Height;
				return String.Format(CultureInfo.InvariantCulture, "{0}{1}", firstLetter, number);
			}
			// Attached positions have no separate end, so the start text is returned.
			return position.PositionStart;
		}

		public override string ToString()
		{
			if (IsBiggerThanOneField())
			{
				return String.Format(CultureInfo.InvariantCulture, "{0}-{1}", PositionStart, PositionEnd);
			}
			else
			{
				return this.PositionStart;
			}
		}

		#endregion

		/// <summary>
		/// Splits at the first '-' and parses each half, so "B2-D5" gives start B2 and end D5. The
		/// end half's start text is fed through PositionEnd to set the size. A '-' at the first
		/// character is not treated as a separator.
		/// </summary>
		public static Position Parse(string position)
		{
			if (position != null && position.Length > 0)
			{
				int indexOfLine = position.IndexOf('-');
				if (indexOfLine > 0)
				{
					Position beginning = Parse(position.Substring(0, indexOfLine));
					Position end = Parse(position.Substring(indexOfLine + 1));

					beginning.PositionEnd = end.PositionStart;
					return beginning;
				}
				else
				{
					Position result = new Position();
					// '%' and '#' followed by text attach to that field. On their own they mean
					// the window's right or bottom edge.
					switch (position[0])
					{
						case '*':
							result.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.RechtsOhneAbstand;
							break;
						case '%':
							if (position.Substring(1).Length > 0)
							{
								result.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.RechtsMitAbstand;
								
							}
							else
							{
								result.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.WindowSized;
								result.ScreenAnchor = Enums.ScreenAnchor.Right;
							}
							break;
						case '&':
							result.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.UntenMitTextwechselUeberschrift;
							break;
						case '#':
							if (position.Substring(1).Length > 0)
							{
								result.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.UntenOhneTextwechselUeberschrift;
							}
							else
							{
								result.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.WindowSized;
								result.ScreenAnchor = Enums.ScreenAnchor.Bottom;
							}
							break;
						default:
							result.FieldAttachmentBehaviour = Enums.FieldAttachmentBehaviour.Normal;
							break;
					}

					// A row part that is not a number makes Convert throw, and the exception is
					// not caught here.
					if (result.FieldAttachmentBehaviour == Enums.FieldAttachmentBehaviour.Normal)
					{
						result.Column = position[0] - 'A';
						result.Row = Convert.ToInt32(position.Substring(1), NumberFormatInfo.InvariantInfo) - 1;
					}
					else
					{
						// For a bare '%' or '#' this is the empty string.
						result.ReferenzFeld = position.Substring(1);
					}

					return result;
				}
			}
			else
			{
				// Null or empty input gives null rather than a Position.
				return null;
			}
		}
	}
}
