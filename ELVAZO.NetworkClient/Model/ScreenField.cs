/*
 * An input or output field of a screen with its data and what a policy sets on it: info box,
 * colours, input rules, display mode, description and value range.
 */
using System.Drawing;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenField : ScreenElement
    {
        public string Data { get; set; }
        public string Description { get; set; }
        public string InfoBox { get; set; }
        public Color? ColorField { get; set; }
        public Color? ColorText { get; set; }
        public Color? ColorTitle { get; set; }
        public bool HasPolicy { get; set; }
        public bool MustModify { get; set; }
        public bool MustVisit { get; set; }
        public bool MustNotBlank { get; set; }
        public bool MustBlank { get; set; }
        public bool SelectText { get; set; }
        public FieldDisplayMode DisplayMode { get; set; }
        public bool Hidden { get; set; }
        public bool Invisible { get; set; }
        public decimal? RangeLow { get; set; }
        public decimal? RangeHigh { get; set; }

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(this.Data);
        }
    }
}
