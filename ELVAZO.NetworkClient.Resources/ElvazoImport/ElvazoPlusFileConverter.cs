using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace ELVAZO.NetworkClient.ElvazoImport
{
  /// <summary>
  /// Cuts the images that DIASPLUS.TXT lists out of a picture file. Each line is
  /// NAME;X;Y;WIDTH;HEIGHT; the part is written as PNG to tempDir under its name (at most ten
  /// characters, like the IFS name the server asks for).
  /// </summary>
  public static class ElvazoPlusFileConverter
  {
    public static string[] ConvertFile(string[] elvazoPlusTxt, string fileName, string tempDir)
    {
      List<string> imageNames = new List<string>();
      using (Bitmap source = new Bitmap(fileName))
      {
        foreach (string line in elvazoPlusTxt)
        {
          string[] parts = line.Split(';');
          if (parts.Length < 5 || parts[0].Trim().Length == 0)
          {
            continue;
          }
          string name = parts[0].Trim().PadExactRight(10).Trim();
          Rectangle area = new Rectangle(
            Convert.ToInt32(parts[1], NumberFormatInfo.InvariantInfo), Convert.ToInt32(parts[2], NumberFormatInfo.InvariantInfo),
            Convert.ToInt32(parts[3], NumberFormatInfo.InvariantInfo), Convert.ToInt32(parts[4], NumberFormatInfo.InvariantInfo));
          area.Intersect(new Rectangle(0, 0, source.Width, source.Height));
          if (area.Width > 0 && area.Height > 0)
          {
            using (Bitmap image = source.Clone(area, source.PixelFormat))
            {
              image.Save(Path.Combine(tempDir, name), ImageFormat.Png);
            }
            imageNames.Add(name);
          }
        }
      }
      return imageNames.ToArray();
    }
  }
}
