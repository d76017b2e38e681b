/*
 * Links a source field to a target element through a mode character and a list of values;
 * CheckValue tests a given value against that list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ELVAZO.NetworkClient.Model
{
  public class ToggleField
  {
    #region Properties

    public ScreenField SourceField { get; set; }
    public ScreenElement TargetElement { get; set; }
    public Char Mode { get; set; }
    public List<String> Values { get; private set; }

    #endregion

    public ToggleField()
    {
      Values = new List<String>();
    }

    public Boolean CheckValue(String value)
    {
      // Mode '+' is true when the value equals any listed string, '-' when it equals none, and any
      // other mode throws.
      if (Mode == '+')
        return CheckValuePositiv(value);

      if (Mode == '-')
        return CheckValueNegativ(value);

      throw new ArgumentOutOfRangeException(String.Format(CultureInfo.CurrentCulture, @"Invalid Toggle Mode {0}", Mode));
    }

    private Boolean CheckValuePositiv(String value)
    {
      foreach (var test in Values)
      {
        if (test == value)
          return true;
      }
      return false;
    }

    private Boolean CheckValueNegativ(String value)
    {
      // Starts true, so an empty list gives true here while '+' gives false.
      var ergebnis = true;
      foreach (var test in Values)
      {
        ergebnis &= test != value;
      }
      return ergebnis;
    }
  }
}
