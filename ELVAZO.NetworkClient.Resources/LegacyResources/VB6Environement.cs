/*
 * The settings of the VB6 client in the registry (HKCU\Software\VB and VBA Program Settings\ELVAZOClient):
 * server configurations, presentation settings per configuration, mask and menu settings, the
 * recently used programs and the VB6 install path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELVAZO.NetworkClient.Model;
using Microsoft.Win32;

namespace ELVAZO.NetworkClient.Resources.LegacyResources
{
  public static class VB6Environement
  {
    /// <summary>
    /// Every key below is opened relative to HKEY_CURRENT_USER plus this base; the trailing
    /// backslash lets subkey paths be appended directly.
    /// </summary>
    private const string REG_BASE = @"Software\VB and VBA Program Settings\ELVAZOClient\";

    public static ConfigClient ReadConfiguration(string name)
    {
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_BASE + @"Server\" + name, false))
      {
        if (key == null)
        {
          // An absent configuration key gives null, not an empty configuration.
          return null;
        }
        ConfigClient config = new ConfigClient();
        config.Name = name;
        config.ServerAddress = Convert.ToString(key.GetValue("Address"));
        config.Library = Convert.ToString(key.GetValue("Library"));
        // A missing Port reads as 0. A missing Address or Library becomes an empty string, because
        // Convert.ToString of null returns an empty string.
        config.Port = Convert.ToInt32(key.GetValue("Port", 0), CultureInfo.InvariantCulture);
        // Only the exact string 1 turns SSL on; any other value, or no value, means off.
        config.UseSsl = Convert.ToString(key.GetValue("UseSsl")) == "1";
        return config;
      }
    }

    public static ConfigClient[] ReadConfigurationList()
    {
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_BASE + "Server", false))
      {
        if (key == null)
        {
          return new ConfigClient[0];
        }
        // Each subkey name under Server is read as one configuration, so the array follows the
        // order of the registry's subkey names.
        return key.GetSubKeyNames().Select(ReadConfiguration).ToArray();
      }
    }

    public static ConfigPresentation ReadPresentationConfiguration(string name)
    {
      return Read(new ConfigPresentation(), @"Presentation\" + name);
    }

    public static void WritePresentationConfig(SessionData sessionData, ConfigPresentation presentationConfig, string name)
    {
      Write(presentationConfig, @"Presentation\" + name);
    }

    public static ConfigPresentationMask ReadMaskPresentationConfig(SessionData sessionData)
    {
      // Mask settings are stored per configuration and per program and mask of the last screen;
      // see MaskKey.
      return Read(new ConfigPresentationMask(), MaskKey(sessionData));
    }

    public static void WriteMaskPresentationConfig(SessionData sessionData, ConfigPresentationMask maskPresentationConfig)
    {
      Write(maskPresentationConfig, MaskKey(sessionData));
    }

    public static ConfigPresentationMask ReadMenuMaskPresentationConfig(SessionData sessionData)
    {
      return Read(new ConfigPresentationMask(), @"Menu\" + sessionData.ConfigClient.Name);
    }

    public static void WriteMenuMaskPresentationConfig(SessionData sessionData, ConfigPresentationMask menuMaskPresentationConfig)
    {
      Write(menuMaskPresentationConfig, @"Menu\" + sessionData.ConfigClient.Name);
    }

    /// <summary>
    /// The VB6 client keeps the program names of the recently used entries; they are looked up in the menu.
    /// </summary>
    public static MenufileItem[] ReadMenuRecentItems(Menufile menufile)
    {
      List<MenufileItem> items = new List<MenufileItem>();
      // All menu items at any depth are collected first, so each stored recent entry can be
      // matched by its program name.
      AddItems(menufile, items);
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_BASE + "MenuRecent", false))
      {
        if (key == null)
        {
          return new MenufileItem[0];
        }
        // Value names are sorted ordinally, which restores the order WriteMenuRecentItems wrote
        // them in (00, 01, …). Each stored program maps to the first menu item with that program,
        // and programs with no such item are dropped.
        return key.GetValueNames().OrderBy(x => x, StringComparer.Ordinal)
          .Select(x => items.FirstOrDefault(i => i.Program == Convert.ToString(key.GetValue(x))))
          .Where(x => x != null).ToArray();
      }
    }

    public static void WriteMenuRecentItems(MenufileItem[] items)
    {
      // The whole old list is removed first, so entries from an earlier, longer list cannot
      // remain; the false argument prevents an error when the key is missing.
      Registry.CurrentUser.DeleteSubKeyTree(REG_BASE + "MenuRecent", false);
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_BASE + "MenuRecent"))
      {
        for (int i = 0; i < items.Length; i++)
        {
          // Index 7 is stored under the name 07, so up to 100 entries sort back in order as
          // strings.
          key.SetValue(i.ToString("D2", CultureInfo.InvariantCulture), items[i].Program);
        }
      }
    }

    public static string GetEnvironmentPath()
    {
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_BASE + "Installer", false))
      {
        // Returns null when the Installer key does not exist.
        return key == null ? null : Convert.ToString(key.GetValue("Path"));
      }
    }

    private static string MaskKey(SessionData sessionData)
    {
      // The key is built from the last entry of Screens, and Last throws if the list is empty. For
      // example, configuration Prod, program ABC and mask M1 give Mask\Prod\ABC_M1.
      ScreenStructure screen = sessionData.Screens.Last();
      return @"Mask\" + sessionData.ConfigClient.Name + @"\" + screen.ProgramName + "_" + screen.MaskName;
    }

    private static void AddItems(MenufileEntry entry, List<MenufileItem> items)
    {
      foreach (MenufileEntry child in entry.Entries)
      {
        if (child is MenufileItem)
        {
          items.Add((MenufileItem)child);
        }
        // The recursion descends into every child, items included, so items nested under other
        // entries are collected too.
        AddItems(child, items);
      }
    }

    /// <summary>
    /// Every value under the key is passed to config.SetValue as a string. If the key is missing,
    /// the fresh config is returned unchanged.
    /// </summary>
    private static T Read<T>(T config, string subKey) where T : ConfigBase
    {
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_BASE + subKey, false))
      {
        if (key != null)
        {
          foreach (string valueName in key.GetValueNames())
          {
            config.SetValue(valueName, Convert.ToString(key.GetValue(valueName)));
          }
        }
      }
      return config;
    }

    private static void Write(ConfigBase config, string subKey)
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_BASE + subKey))
      {
        // Only the pairs returned by GetModifiedValuesAndReset are written; CreateSubKey creates
        // the key first if it does not exist.
        foreach (KeyValuePair<string, string> value in config.GetModifiedValuesAndReset())
        {
          key.SetValue(value.Key, value.Value);
        }
      }
    }
  }
}
