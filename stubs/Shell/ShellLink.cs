/*
 * Stand-in for the vbAccelerator shell-link component (no served package writes .lnk files):
 * ShellLink.Save writes a Windows shell link file (MS-SHLLINK layout: header, link info with the
 * local target path, description and icon location strings); ShellExecute.ShowFilePropertyDlg
 * has no property dialog here and only checks that the file exists.
 */
using System;
using System.IO;
using System.Text;

namespace vbAccelerator.Components.Shell
{
    public class ShellLink
    {
        public enum LinkDisplayMode
        {
            edmNormal = 1,
            edmMaximized = 3,
            edmMinimized = 7,
        }

        public string ShortCutFile { get; set; }
        public string Target { get; set; }
        public string Description { get; set; }
        public string IconPath { get; set; }
        public LinkDisplayMode DisplayMode { get; set; }

        public void Save()
        {
            // flags: HasLinkInfo, HasName (description), HasIconLocation, IsUnicode
            int flags = 0x02 | 0x80 | (Description != null ? 0x04 : 0) | (IconPath != null ? 0x40 : 0);
            using (BinaryWriter w = new BinaryWriter(File.Create(ShortCutFile)))
            {
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(flags);
                w.Write(File.Exists(Target) ? 0x20 : 0x10); // archive file or directory
                w.Write(new byte[24]); // creation, access and write times
                w.Write(File.Exists(Target) ? (int)new FileInfo(Target).Length : 0);
                w.Write(0); // icon index
                w.Write((int)DisplayMode);
                w.Write(new byte[12]); // hot key and reserved
                byte[] path = Encoding.Default.GetBytes(Target + "\0");
                w.Write(28 + 17 + path.Length + 1); // LinkInfoSize
                w.Write(28); // LinkInfoHeaderSize
                w.Write(1); // VolumeIDAndLocalBasePath
                w.Write(28); // VolumeIDOffset
                w.Write(28 + 17); // LocalBasePathOffset
                w.Write(0); // CommonNetworkRelativeLinkOffset
                w.Write(28 + 17 + path.Length); // CommonPathSuffixOffset
                w.Write(17); w.Write(3); w.Write(0); w.Write(16); w.Write((byte)0); // fixed drive, no label
                w.Write(path);
                w.Write((byte)0);
                WriteString(w, Description);
                WriteString(w, IconPath);
                w.Write(0); // terminal block
            }
        }

        private static void WriteString(BinaryWriter w, string value)
        {
            if (value != null)
            {
                w.Write((short)value.Length);
                w.Write(Encoding.Unicode.GetBytes(value));
            }
        }
    }

    public static class ShellExecute
    {
        public static void ShowFilePropertyDlg(string fileName)
        {
            if (!File.Exists(fileName) && !Directory.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }
        }
    }
}
