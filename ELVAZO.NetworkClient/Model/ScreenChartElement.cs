/*
 * Ties a chart element to a screen field; Description falls back to the field's description until
 * it is set, and setting null restores the fallback.
 */
using System;

namespace ELVAZO.NetworkClient.Model
{
  public class ScreenChartElement : ScreenElement
  {
    #region Properties

    public ScreenField Field { get; set; }

    public String Description
    {
      get { return description ?? Field.Description; }
      set { description = value; }
    }

    #endregion

    private String description = null;
  }
}
