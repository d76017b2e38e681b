namespace ELVAZO.NetworkClient.Resources
{
  /// <summary>
  /// Bitness of an Office installation; the values are the loop index of OfficeVersion.
  /// </summary>
  public enum OfficeBitVersion
  {
    BitVersion32 = 0,
    BitVersion64 = 1,
  }

  /// <summary>
  /// Office applications, named as their COM class ("Outlook.Application").
  /// </summary>
  public enum OfficeApplicationType
  {
    Outlook,
    Word,
    Excel,
    Access,
  }
}
