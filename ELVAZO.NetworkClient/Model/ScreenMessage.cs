/*
 * A message for the user, with its kind and the buttons to answer it.
 */
using System;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    [Serializable]
    public class ScreenMessage
    {
        public string Text { get; set; }
        public MessageType MessageType { get; set; }
        public MessageButtons Buttons { get; set; }
    }
}
