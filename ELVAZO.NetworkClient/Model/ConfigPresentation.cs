/*
 * Holds one user's presentation settings, such as fonts, icon size, a recognition colour, dialog
 * paths and the favourites and recents menus. Most settings are kept as strings in the ConfigBase
 * store. Each getter reads its key with Get, parses the text and falls back to a fixed default
 * when the text is missing or malformed, logging any parse failure at debug level. Each setter
 * formats its value and writes it with SetModified. The recognition images and the two menu arrays
 * are cached in fields: the images are drawn on first access and dropped when the colour changes,
 * and the menus are deserialized once and replaced on set.
 */
using System;
using System.Drawing;
using System.Security.Permissions;
using System.Xml.Serialization;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class ConfigPresentation : ConfigBase
    {
        /// <summary>
        /// One static logger for the class, named after the declaring type found by reflection; in
        /// this class it only receives debug messages about unreadable stored values.
        /// </summary>
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Caches for the drawn recognition images; both are rebuilt lazily from RecognitionColor
        /// and reset to null by its setter.
        /// </summary>
        private Icon recognitionIcon = null;
        private Bitmap recognitionBitmap = null;
        /// <summary>
        /// Deserialized menu arrays; null means not yet read, so the next getter parses the stored
        /// XML text.
        /// </summary>
        private MenufileItem[] menuFavorites = null;
        private MenufileItem[] menuRecents = null;

        /// <summary>
        /// Layout measurements live only in these fields and not in the Get/SetModified store, so
        /// they start at zero until a caller sets them.
        /// </summary>
        private int cellSizeWidth;
        private int cellSizeHeight;
        private int cellBorderX;
        private int cellBorderY;
        private int titleFieldSpace;
        private int fieldBorderBottom;
        private int fieldContentHeight;
        private int gridSpace;
        private int titleMaxLength;
        private Color colorFieldError;
        /// <summary>
        /// No default is assigned, so the mask stays null until set.
        /// </summary>
        private bool[] invalidCharMask;

        /// <summary>
        /// Read from the system message-box font on every access and never stored.
        /// </summary>
        public static float FontSizeDefault => SystemFonts.MessageBoxFont.Size;

        public static float FontSizeMenu => SystemFonts.MenuFont.Size;

        /// <summary>
        /// The three sizes stack on the user delta: with a 9-point system font and a delta of 1,
        /// Small is 10, Normal is 11.5 and Big is 15.
        /// </summary>
        public float FontSizeSmall => FontSizeDefault + FontSizeDelta;

        public float FontSizeNormal => FontSizeSmall + 1.5f;

        public float FontSizeBig => FontSizeSmall + 5f;

        public static string FontMenu => SystemFonts.MenuFont.Name;

        public int CellSizeWidth
        {
            get => cellSizeWidth;
            set => cellSizeWidth = value;
        }

        public int CellSizeHeight
        {
            get => cellSizeHeight;
            set => cellSizeHeight = value;
        }

        public int CellBorderX
        {
            get => cellBorderX;
            set => cellBorderX = value;
        }

        public int CellBorderY
        {
            get => cellBorderY;
            set => cellBorderY = value;
        }

        public int TitleFieldSpace
        {
            get => titleFieldSpace;
            set => titleFieldSpace = value;
        }

        public int FieldBorderBottom
        {
            get => fieldBorderBottom;
            set => fieldBorderBottom = value;
        }

        public int FieldContentHeight
        {
            get => fieldContentHeight;
            set => fieldContentHeight = value;
        }

        public int GridSpace
        {
            get => gridSpace;
            set => gridSpace = value;
        }

        public int TitleMaxLength
        {
            get => titleMaxLength;
            set => titleMaxLength = value;
        }

        public Color ColorFieldError
        {
            get => colorFieldError;
            set => colorFieldError = value;
        }

        public bool[] InvalidCharMask
        {
            get => invalidCharMask;
            set => invalidCharMask = value;
        }

        #region Generic Configurations

        /// <summary>
        /// A missing or non-numeric value yields 0, so the small size falls back to the plain
        /// system font size.
        /// </summary>
        public float FontSizeDelta
        {
            get
            {
                var s = Get("FontSizeDelta");
                if (!string.IsNullOrEmpty(s))
                {
                    try
                    {
                        // Parsed with the current culture, the same culture that the setter's
                        // ToString uses, unlike the invariant-culture integer settings below.
                        return Convert.ToSingle(s);
                    }
                    catch (Exception ex)
                    {
                        logger.DebugFormatException(ex,
                            "Invalid format stored for {0}, using default value", "FontSizeDelta");
                    }
                }
                return 0;
            }
            set
            {
                SetModified("FontSizeDelta", value.ToString());
            }
        }

        public string FontNormal
        {
            get
            {
                // The pattern test rejects null as well as non-strings, and empty text also falls
                // back to the system message-box font name.
                if (Get("FontNormal") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return SystemFonts.MessageBoxFont.Name;
            }
            set { SetModified("FontNormal", value); }
        }

        public string FontFixed
        {
            get
            {
                if (Get("FontFixed") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return "Lucida Console";
            }
            set { SetModified("FontFixed", value); }
        }

        /// <summary>
        /// Defaults to 32 when the key is missing or not an integer; both directions use the
        /// invariant culture, so the text reads back the same under any locale.
        /// </summary>
        public int SlidebarIconSize
        {
            get
            {
                string s = Get("SlidebarIconSize");
                if (!string.IsNullOrEmpty(s))
                {
                    try
                    {
                        return Convert.ToInt32(s, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        logger.DebugFormatException(ex,
                            "Invalid format stored for {0}, using default value", "SlidebarIconSize");
                    }
                }
                return 32;
            }
            set
            {
                SetModified("SlidebarIconSize", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public string RecognitionText
        {
            get
            {
                if (Get("RecognitionText") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return "";
            }
            set
            {
                SetModified("RecognitionText", value);
            }
        }

        /// <summary>
        /// Stored as the colour's signed ARGB integer in invariant culture; for opaque red, ToArgb
        /// gives -65536 and that text is stored. The getter returns null for empty or unparseable
        /// text, meaning no recognition colour.
        /// </summary>
        public Color? RecognitionColor
        {
            get
            {
                if (Get("RecognitionColor") is string s && !string.IsNullOrEmpty(s))
                {
                    try
                    {
                        return Color.FromArgb(Convert.ToInt32(s, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    catch (Exception ex)
                    {
                        logger.DebugFormatException(ex,
                            "Invalid format stored for {0}, using default value", "RecognitionColor");
                    }
                }
                return default(Color?);
            }
            set
            {
                if (value != null)
                {
                    SetModified("RecognitionColor", value.Value.ToArgb().ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    // An empty string stands for no colour, and the getter maps it back to null.
                    SetModified("RecognitionColor", "");
                }
                // Dropping both caches makes the next image access redraw with the new colour, or
                // return null if the colour was cleared.
                recognitionIcon = null;
                recognitionBitmap = null;
            }
        }

        public Bitmap RecognitionBitmap
        {
            // Demands full trust from every caller on the stack before drawing.
            [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
            get
            {
                // Drawn once per colour as a 16x16 bitmap filled entirely with the colour and
                // reused until RecognitionColor is set again; without a colour the result stays
                // null.
                if (recognitionBitmap == null && RecognitionColor != null)
                {
                    recognitionBitmap = new Bitmap(16, 16);
                    using (var g = Graphics.FromImage(recognitionBitmap))
                    {
                        g.Clear(RecognitionColor.Value);
                    }
                }
                return recognitionBitmap;
            }
        }

        public Icon RecognitionIconTaskbar
        {
            [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
            get
            {
                if (recognitionIcon == null && RecognitionColor != null)
                {
                    using (var bitmap = new Bitmap(16, 16))
                    {
                        using (var g = Graphics.FromImage(bitmap))
                        using (var brush = new SolidBrush(RecognitionColor.Value))
                        {
                            // Only a 10x10 square at (6,6), covering pixels 6 to 15, is painted, so
                            // the colour sits in the lower-right corner and the rest of the new bitmap
                            // stays transparent.
                            g.FillRectangle(brush, new Rectangle(6, 6, 10, 10));
                        }
                        // The icon is built from an icon handle taken before the using block
                        // disposes the bitmap; the icon is cached, not the bitmap.
                        recognitionIcon = Icon.FromHandle(bitmap.GetHicon());
                    }
                }
                return recognitionIcon;
            }
        }

        /// <summary>
        /// The getter always returns VisualStyle.Default, because any parsed or failed value other
        /// than Default is logged and replaced; the setter still stores whatever value it is given.
        /// </summary>
        public VisualStyle VisualStyle
        {
            get
            {
                VisualStyle vs = VisualStyle.Default;
                if (Get("VisualStyle") is string s && !string.IsNullOrEmpty(s))
                {
                    if (!Enum.TryParse(s, out vs))
                    {
                        logger.DebugFormat("Invalid format stored for {0}, using default value", "VisualStyle");
                    }
                }
                if (vs != VisualStyle.Default)
                {
                    logger.DebugFormat("Nur Default wird zurzeit für VisualStyle Unterstützt");
                    vs = VisualStyle.Default;
                }
                return vs;
            }
            set { SetModified("VisualStyle", value.ToString()); }
        }

        #endregion

        #region Multiple Screen Stuff

        public string FullscreenDevice
        {
            get
            {
                // Empty stored text also counts as unset.
                if (Get("FullscreenDevice") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return null; // meaning "not set"
            }
            set { SetModified("FullscreenDevice", value); }
        }

        #endregion

        #region UI Configuration

        public bool FieldtippsEnabled
        {
            get
            {
                if (Get("FieldtippsEnabled") is string s && !string.IsNullOrEmpty(s))
                {
                    try
                    {
                        // Convert.ToBoolean accepts True or False in any letter case, matching the
                        // bool.ToString text that the setter writes; anything else is logged and
                        // falls back to true.
                        return Convert.ToBoolean(s, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        logger.DebugFormatException(ex,
                            "Invalid format stored for {0}, using default value", "FieldtippsEnabled");
                    }
                }
                return true; // default = enabled
            }
            set
            {
                SetModified("FieldtippsEnabled", value.ToString());
            }
        }

        #endregion

        #region File-Dialog functions

        public bool LastUsedPrintLandscape
        {
            get
            {
                if (Get("LastUsedPrintLandscape") is string s && !string.IsNullOrEmpty(s))
                {
                    try
                    {
                        return Convert.ToBoolean(s, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        logger.DebugFormatException(ex,
                            "Invalid format stored for {0}, using default value", "LastUsedPrintLandscape");
                    }
                }
                return true; // default = landscape
            }
            set { SetModified("LastUsedPrintLandscape", value.ToString()); }
        }

        /// <summary>
        /// These three dialog paths return null when unset, while the FileMaker paths below return
        /// an empty string, so callers see two forms of unset.
        /// </summary>
        public string LastUsedSavePath
        {
            get
            {
                if (Get("LastUsedSavePath") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return null;
            }
            set { SetModified("LastUsedSavePath", value); }
        }

        public string LastUsedOpenPath
        {
            get
            {
                if (Get("LastUsedOpenPath") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return null;
            }
            set { SetModified("LastUsedOpenPath", value); }
        }

        public string LastUsedNcmPath
        {
            get
            {
                if (Get("LastUsedNcmPath") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return null;
            }
            set { SetModified("LastUsedNcmPath", value); }
        }

        #endregion

        public string LastUsedFileMakerPath
        {
            get
            {
                if (Get("LastUsedFileMakerPath") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return "";
            }
            set { SetModified("LastUsedFileMakerPath", value); }
        }
        
        public string LastUsedFileMakerPathDat
        {
            get
            {
                if (Get("LastUsedFileMakerPathDat") is string s && !string.IsNullOrEmpty(s))
                    return s;
                return "";
            }
            set { SetModified("LastUsedFileMakerPathDat", value); }
        }

        /// <summary>
        /// Falls back to 0 when missing or not an integer, using the invariant culture in both
        /// directions.
        /// </summary>
        public int LastUsedFileMakerFilterIndex
        {
            get
            {
                if (Get("LastUsedFileMakerFilterIndex") is string s && !string.IsNullOrEmpty(s))
                {
                    try
                    {
                        return Convert.ToInt32(s, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex)
                    {
                        logger.DebugFormatException(ex,
                            "Invalid format stored for {0}, using default value", "LastUsedFileMakerFilterIndex");
                    }
                }
                return 0;
            }
            set { SetModified("LastUsedFileMakerFilterIndex", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        #region Favorites and Recently Used File Locations

        /// <summary>
        /// Left out of XML serialization of this object, because its content is already kept as
        /// one-line XML text under the MenuFavorites key.
        /// </summary>
        [XmlIgnore]
        public MenufileItem[] MenuFavorites
        {
            get
            {
                // The empty array is the fallback when stored text is missing or cannot be
                // deserialized; a failed read is not cached, so the next get tries again and logs
                // again.
                var result = new MenufileItem[] { };
                if (menuFavorites != null)
                {
                    // The cached array itself is returned, so changes to its elements alter the
                    // cache without being stored; only assigning the property writes them.
                    result = menuFavorites;
                }
                else
                {
                    try
                    {
                        var xs = new XmlSerializer(typeof(MenufileItem[]));
                        using (var reader = new System.IO.StringReader(Get("MenuFavorites")))
                        {
                            result = xs.Deserialize(reader) as MenufileItem[];
                            menuFavorites = result;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.DebugFormatException(ex, "Invalid format stored for {0}, using default value", "MenuFavorites");
                    }
                }
                return result;
            }
            set
            {
                // Serializes into an in-memory stream and rewinds it so the reader starts at the
                // first byte. It then reads the XML back as text and removes line breaks before
                // storing it. The array is cached afterwards so that the getter skips parsing.
                var xs = new XmlSerializer(typeof(MenufileItem[]));
                using (var memoryStream = new System.IO.MemoryStream())
                using (var reader = new System.IO.StreamReader(memoryStream))
                {
                    xs.Serialize(memoryStream, value);
                    memoryStream.Position = 0;
                    SetModified("MenuFavorites", reader.ReadToEnd().Replace(Environment.NewLine, ""));
                    menuFavorites = value;
                }
            }
        }

        /// <summary>
        /// Uses the same scheme as MenuFavorites, under the MenuRecents key with its own cache.
        /// </summary>
        [XmlIgnore]
        public MenufileItem[] MenuRecents
        {
            get
            {
                var result = new MenufileItem[] { };
                if (menuRecents != null)
                {
                    result = menuRecents;
                }
                else
                {
                    try
                    {
                        var xs = new XmlSerializer(typeof(MenufileItem[]));
                        using (var reader = new System.IO.StringReader(Get("MenuRecents")))
                        {
                            result = xs.Deserialize(reader) as MenufileItem[];
                            menuRecents = result;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.DebugFormatException(ex, "Invalid format stored for {0}, using default value", "MenuRecents");
                    }
                }
                return result;
            }
            set
            {
                var xs = new XmlSerializer(typeof(MenufileItem[]));
                using (var memoryStream = new System.IO.MemoryStream())
                using (var reader = new System.IO.StreamReader(memoryStream))
                {
                    xs.Serialize(memoryStream, value);
                    memoryStream.Position = 0;
                    SetModified("MenuRecents", reader.ReadToEnd().Replace(Environment.NewLine, ""));
                    menuRecents = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Only the error colour gets a default here: an opaque light red with red 255 and green
        /// and blue 128; the other layout fields stay zero or null.
        /// </summary>
        public ConfigPresentation()
        {
            // Set up default values with properties on code.
            ColorFieldError = Color.FromArgb(255, 128, 128);
        }
    }
}
