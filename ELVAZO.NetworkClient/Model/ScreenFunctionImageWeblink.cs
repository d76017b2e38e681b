/*
 * Defines a web-link screen function that opens as a popup, with preset text and icon 7.
 */
using System;
using System.Drawing;

namespace ELVAZO.NetworkClient.Model
{
  public class ScreenFunctionImageWeblink : ScreenFunction
  {
    public String Link { get; set; }

    public ScreenFunctionImageWeblink()
    {
      IsPopup = true;
      Text = @"Weblink öffnen...";
      Icon = 7;
    }
  }
}
