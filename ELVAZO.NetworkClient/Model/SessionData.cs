/*
 * Keeps the state of one client session: login inputs, server feature flags, version and project
 * details reported by the server, the screens, message and status it returned, the next command to
 * send, and pending download data. The class is marked [Serializable] for .NET serialization.
 * IsFeatureSupported tests the ServerFeatures flags. GenerateSessionInfo copies the login and
 * feature subset into a smaller SessionInfo object.
 */
using System;
using System.Collections.Generic;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
  [Serializable]
  public class SessionData
  {
    #region Properties

    public ConfigClient ConfigClient { get; set; }

    public Boolean LoginFirstSignon { get; set; }
    public String LoginUserId { get; set; }
    public String LoginPassword { get; set; }
    public String LoginProgram { get; set; }
    public String LoginFkt { get; set; }
    public String LoginLsf { get; set; }
    public String LoginRes { get; set; }
    public String LoginIdx { get; set; }
    public String LoginLicenseKey { get; set; }
    public MaskFile LoginNcm { get; set; }
    public Boolean LoginAlwaysPrompt { get; set; }
    public Boolean LoginManual { get; set; }
    public ServerFeature ServerFeatures { get; set; }

    public String SessionRequiredVersionClient { get; set; }
    public String SessionVersionDatabase { get; set; }
    public Decimal SessionVersionElvazo { get; set; }
    public MenufileVersion SessionVersionMenu { get; set; }
    public String SessionLibrary { get; set; }
    public String SessionBuchhaltung { get; set; }
    public String SessionDescription { get; set; }
    public String SessionProjekt { get; set; }
    public DateTime SessionServerTime { get; set; }
    public String SessionJobNumber { get; set; }

    public List<ScreenStructure> Screens { get; set; } // Output von Server
    public ScreenMessage Message { get; set; } // Output von Server
    public ScreenStatus Status { get; set; } // Output von Server

    public Boolean Terminating { get; set; } // Input von Server

    public String Command { get; set; } // Input an Server

    public String DelayedDownload { get; set; }
    public Boolean DelayedDownloadPrompt { get; set; }

    public String FileDownloadData { get; set; }

    public List<String> Policy { get; set; }

    public Boolean IsMultimediaFolderCleared { get; set; }

    #endregion

    public SessionData()
    {
      // Screens starts empty, so callers can add to it without a null check, though the public
      // setter can still replace it.
      Screens = new List<ScreenStructure>();
      // A new session counts as a first sign-on until something sets this to false.
      LoginFirstSignon = true;
    }

   public bool IsFeatureSupported(ServerFeature serverFeature)
   {
     // Enum.HasFlag is true only when every bit of serverFeature is also set in ServerFeatures, so
     // a combined argument requires all of its flags.
     return ServerFeatures.HasFlag(serverFeature);
   }

    public SessionInfo GenerateSessionInfo()
    {
      // Only config, user id, password and features are carried over; screens, versions and the
      // other session fields are left out.
      return
        new SessionInfo
          {
            ConfigClient = this.ConfigClient,
            LoginUserId = LoginUserId,
            LoginPassword = LoginPassword,
            ServerFeatures = ServerFeatures
          };
    }
  }
}
