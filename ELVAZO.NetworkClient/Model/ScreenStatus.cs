/*
 * Carries a server progress status: text plus the current and maximum step counts.
 */
using System;

namespace ELVAZO.NetworkClient.Model
{
  [Serializable]
  public class ScreenStatus
  {
    #region Properties

    public String Text { get; set; }
    public Int32 CurrentStep { get; set; }
    public Int32 MaxSteps { get; set; }

    #endregion
  }
}
