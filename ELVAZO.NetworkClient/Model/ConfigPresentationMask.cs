/*
 * Keeps a screen mask's presentation settings as text entries, read with the inherited Get and
 * written with SetModified under a key named after each property. Each typed getter parses its
 * entry with invariant culture. When the entry is empty or fails to parse, the getter logs at
 * debug level and returns a fixed fallback. Setters write the value back in the same text form,
 * joining arrays and point or size pairs with commas. Content size, row and column counts and the
 * tip counters are kept only in memory. HasValidConfig depends on the row and column counts having
 * been set to non-zero values.
 */
namespace ELVAZO.NetworkClient.Model
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    public class ConfigPresentationMask : ConfigBase
    {
        /// <summary>
        /// Shared by all instances and used only to record entries that fail to parse.
        /// </summary>
        private static readonly IElvazoClientLog logger = ElvazoClientLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public int ContentHeight { get; set; }
        public int ContentWidth { get; set; }
        /// <summary>
        /// Parses a comma list such as "2,0,1" into {2,0,1}. Blanks around a number are accepted by
        /// Convert, but an empty piece, as in "2,,1", throws and the whole list falls back.
        /// </summary>
        public int[] ColumnOrders
        {
            get
            {
                var stored = Get("ColumnOrders");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return stored.Split(',').ToList().ConvertAll<int>((x) =>
                            Convert.ToInt32(x, NumberFormatInfo.InvariantInfo)).ToArray();
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ColumnOrders");
                    }
                }
                // An empty array means nothing usable was stored, so callers must check Length
                // before indexing.
                return new int[0]; // == invalid value
            }
            // An empty array is stored as an empty string, which the getter treats as unset, so it
            // reads back as an empty array again.
            set { SetModified("ColumnOrders", string.Join<int>(",", value)); }
        }
        /// <summary>
        /// Falls back to -1 so that a missing entry can be told apart from a stored size of 0.
        /// </summary>
        public int ContainerSize
        {
            get
            {
                var stored = Get("ContainerSize");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return Convert.ToInt32(stored, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ContainerSize");
                    }
                }
                return -1; // == invalid value
            }
            set { SetModified("ContainerSize", value.ToString(CultureInfo.InvariantCulture)); }
        }
        /// <summary>
        /// Counts per field, kept only in memory and never written to the store; only the class
        /// itself can replace the dictionary.
        /// </summary>
        public Dictionary<ScreenField, int> FieldTipShowCount { get; private set; }
        /// <summary>
        /// The fallback of 0 cannot be told apart from a stored "0".
        /// </summary>
        public int Fenstermodus
        {
            get
            {
                var stored = Get("Fenstermodus");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return Convert.ToInt32(stored, CultureInfo.InvariantCulture.NumberFormat);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "Fenstermodus");
                    }
                }
                return 0; // == invalid value
            }
            set { SetModified("Fenstermodus", value.ToString(CultureInfo.InvariantCulture)); }
        }
        /// <summary>
        /// Only zero fails this check, so negative counts still count as valid.
        /// </summary>
        public bool HasValidConfig { get { return this.NumberOfColumns != 0 && this.NumberOfRows != 0; } }
        /// <summary>
        /// Convert.ToBoolean accepts "True" or "False" in any case, which matches what
        /// bool.ToString writes. Text such as "1" throws and falls back to false.
        /// </summary>
        public bool ExpandRecords
        {
            get
            {
                var stored = Get("ExpandRecords");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return Convert.ToBoolean(stored, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ExpandRecords");
                    }
                }
                return false;
            }
            set { SetModified("ExpandRecords", value.ToString()); }
        }
        public int NumberOfColumns { set; get; }
        public int NumberOfRows { set; get; }
        /// <summary>
        /// A missing or malformed entry reads as 0, the same as a stored 0.
        /// </summary>
        public int RefreshTimer
        {
            get
            {
                var stored = Get("RefreshTimer");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return Convert.ToInt32(stored, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "RefreshTimer");
                    }
                }
                return 0;
            }
            set { SetModified("RefreshTimer", value.ToString(CultureInfo.InvariantCulture)); }
        }
        /// <summary>
        /// Both a missing entry and an empty one read as "", so the getter never returns null.
        /// </summary>
        public string LastUsedFileMakerFile
        {
            get
            {
                var stored = Get("LastUsedFileMakerFile");
                if (!string.IsNullOrEmpty(stored))
                    return stored;
                return "";
            }
            set { SetModified("LastUsedFileMakerFile", value); }
        }
        public bool AutoHide
        {
            get
            {
                var stored = Get("AutoHide");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return Convert.ToBoolean(stored, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "AutoHide");
                    }
                }
                return false;
            }
            set { SetModified("AutoHide", value.ToString()); }
        }
        /// <summary>
        /// Stored as the enum's number and parsed as Int16. A number outside the short range falls
        /// back to Normal. A number inside that range with no matching member is still cast and
        /// returned.
        /// </summary>
        public Enums.MenuDisplayMode DisplayMode
        {
            get
            {
                var stored = Get("DisplayMode");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return (Enums.MenuDisplayMode)Convert.ToInt16(stored, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "DisplayMode");
                    }
                }
                return Enums.MenuDisplayMode.Normal;
            }
            // Writes the numeric value, not the member name, because the getter parses a number.
            set { SetModified("DisplayMode", ((int)value).ToString(CultureInfo.InvariantCulture)); }
        }
        public bool OpenGroups
        {
            get
            {
                var stored = Get("OpenGroups");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return Convert.ToBoolean(stored, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "OpenGroups");
                    }
                }
                return false;
            }
            set { SetModified("OpenGroups", value.ToString()); }
        }
        public bool MinimizeToSystray
        {
            get
            {
                var stored = Get("MinimizeToSystray");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return Convert.ToBoolean(stored, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "MinimizeToSystray");
                    }
                }
                return false;
            }
            set { SetModified("MinimizeToSystray", value.ToString()); }
        }
        /// <summary>
        /// Same format and fallback as ColumnOrders: one comma-separated integer per column.
        /// </summary>
        public int[] ColumnSizes
        {
            get
            {
                var stored = Get("ColumnSizes");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        return stored.Split(',').ToList().ConvertAll<int>((x) =>
                            Convert.ToInt32(x, NumberFormatInfo.InvariantInfo)).ToArray();
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ColumnSizes");
                    }
                }
                return new int[0]; // == invalid value
            }
            set { SetModified("ColumnSizes", string.Join<int>(",", value)); }
        }
        /// <summary>
        /// Stored as "x,y", so "120,40" gives Point(120, 40). With fewer than two numbers the index
        /// throws and the getter returns (0,0). Numbers after the second are ignored.
        /// </summary>
        public Point WindowPosition
        {
            get
            {
                var stored = Get("WindowPosition");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        int[] list = stored.Split(',').ToList().ConvertAll((x) => Convert.ToInt32(x, NumberFormatInfo.InvariantInfo)).ToArray();
                        return new Point(list[0], list[1]);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "WindowPosition");
                    }
                }
                return new Point();
            }
            set
            {
                SetModified("WindowPosition", value.X.ToString(CultureInfo.InvariantCulture) + "," + value.Y.ToString(CultureInfo.InvariantCulture));
            }
        }
        /// <summary>
        /// Stored as "width,height" and parsed the same way as WindowPosition, falling back to an
        /// empty Size.
        /// </summary>
        public Size WindowSize
        {
            get
            {
                var stored = Get("WindowSize");
                if (!string.IsNullOrEmpty(stored))
                {
                    try
                    {
                        int[] list = stored.Split(',').ToList().ConvertAll((x) => Convert.ToInt32(x, NumberFormatInfo.InvariantInfo)).ToArray();
                        return new Size(list[0], list[1]);
                    }
                    catch (Exception e)
                    {
                        logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "WindowSize");
                    }
                }
                return new Size();
            }
            set
            {
                SetModified("WindowSize", value.Width.ToString(CultureInfo.InvariantCulture) + "," + value.Height.ToString(CultureInfo.InvariantCulture));
            }
        }

        public ConfigPresentationMask()
        {
            FieldTipShowCount = new Dictionary<ScreenField, int>();
        }

        /// <summary>
        /// On the first call for a field it adds 0 and then increments it, so the count becomes 1.
        /// It rebuilds the dictionary if it is null. Keys depend on ScreenField's equality.
        /// </summary>
        public void IncrementFieldTypDisplayCount(ScreenField screenField)
        {
            if (FieldTipShowCount == null)
            {
                FieldTipShowCount = new Dictionary<ScreenField, int>();
            }
            if (!FieldTipShowCount.ContainsKey(screenField))
            {
                FieldTipShowCount.Add(screenField, 0);
            }
            FieldTipShowCount[screenField] = FieldTipShowCount[screenField] + 1;
        }
    }
}
