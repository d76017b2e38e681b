/*
 * One display column: a wide and a short header text, alignment, width, data type and an optional
 * alternative colour, which is null when none is set.
 */
namespace ELVAZO.NetworkClient.Model
{
	using System.Drawing;
	using ELVAZO.NetworkClient.Model.Enums;

    /// <summary>
	/// Beschreibt die Spalte eines Screens.
	/// </summary>
	public class ScreenColumn
	{
		#region Properties

        public string TextWide { get; set; }
        public string TextSmall { get; set; }
        public ScreenColumnAlignment Alignment { get; set; }
        public int Width { get; set; }
        public Color? AlternativeColor { get; set; }
        public DataType DataType { get; set; }

        #endregion
    }
}
