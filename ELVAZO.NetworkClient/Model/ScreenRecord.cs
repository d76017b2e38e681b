/*
 * Holds one screen row with its key, selectable flag and sub-record count; Cells starts empty and
 * cannot be replaced.
 */
using System;
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
  public class ScreenRecord
  {
    #region Properties

    public string Key { get; set; }
    public Boolean Selectable { get; set; }
    public Int16 SubRecordsCount { get; set; }
    public List<ScreenCell> Cells { get; private set; }

    #endregion

    public ScreenRecord()
    {
      Cells = new List<ScreenCell>();
    }
  }
}
