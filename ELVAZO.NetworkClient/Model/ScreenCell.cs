/*
 * A grid cell that holds one or more lines of text and an effect. ToString returns one "X" line
 * per content line, so it shows the size of the content without the content itself. Content is
 * created only by the params constructor. FirstLine, HasMultilines and ToString need it to be set.
 */
namespace ELVAZO.NetworkClient.Model
{
    using System.Collections.Generic;
    using System.Text;

    using ELVAZO.NetworkClient.Model.Enums;

    /// <summary>
    /// Eine Zelle im Raster
    /// </summary>
    public class ScreenCell
    {
        public List<string> Content { get; private set; }
        public ScreenCellEffect Effect { get; set; }

        public ScreenCell()
        {
        }

        public ScreenCell(params string[] content)
        {
            this.Content = new List<string>();
            this.Content.AddRange(content);
        }

        public string FirstLine
        {
            get
            {
                if (this.Content.Count > 0)
                {
                    return this.Content[0];
                }

                // A cell with no lines reads as an empty string.
                return "";
            }
        }

        public bool HasMultilines
        {
            get
            {
                return this.Content.Count > 1;
            }
        }

        /// Class needs ToString override since framework calls ToString.
        public override string ToString()
        {
            return this.GetStripedContent();
        }

        /// Returns one placeholder line per content line instead of the content.
        private string GetStripedContent()
        {
            // Two content lines give "X" twice, each followed by Environment.NewLine.
            var result = new StringBuilder();
            for (var i = 0; i < this.Content.Count; i++)
            {
                result.AppendLine("X");
            }

            return result.ToString();
        }
    }
}
