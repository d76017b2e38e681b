/*
 * One screen sent by the server: its elements, the program and mask it belongs to, its policy lines
 * and what the client keeps for it (presentation settings, container size, program icon).
 */
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
    public class ScreenStructure : ScreenElement
    {
        public string ProgramName { get; set; }
        public string MaskName { get; set; }
        public List<string> Policy { get; private set; }
        public bool PolicyApplied { get; set; }
        public bool HasPolicy { get; set; }
        public ScreenField PolicyFocus { get; set; }
        public ConfigPresentationMask MaskPresentationConfig { get; set; }
        public int RequestedContainerSize { get; set; }
        public IconSet Icon { get; set; }

        public ScreenStructure()
        {
            this.Policy = new List<string>();
        }
    }
}
