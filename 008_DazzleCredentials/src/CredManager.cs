using System;
using System.IO;

namespace Dazzle.Credentials
{
  /// <summary>
  /// The user's saved store credentials. They are kept in the credential store, here one file per
  /// credential in the user's local application data folder (Obrotro\SelfService\Credentials):
  /// "*.cred" for a password, "*.sso" for a single sign-on ticket.
  /// </summary>
  public static class CredManager
  {
    /// <summary>
    /// The folder of the credential store.
    /// </summary>
    public static string StoreFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "SelfService", "Credentials");

    /// <summary>
    /// False after the credentials were flushed (log-off): pass-through sign-on is not used
    /// again until ResetUseOfSSO (an explicit logon).
    /// </summary>
    public static bool UseSSO { get; private set; } = true;

    /// <summary>
    /// Deletes every saved credential and stops the use of single sign-on.
    /// </summary>
    public static void FlushAllCreds()
    {
      UseSSO = false;
      if (Directory.Exists(StoreFolder))
      {
        foreach (string file in Directory.GetFiles(StoreFolder))
        {
          File.Delete(file);
        }
      }
    }

    /// <summary>
    /// True if a password is saved; with includeSSO, a single sign-on ticket in use also counts.
    /// </summary>
    public static bool HasAnyCreds(bool includeSSO)
    {
      return Directory.Exists(StoreFolder) && (Directory.GetFiles(StoreFolder, "*.cred").Length > 0
        || (includeSSO && UseSSO && Directory.GetFiles(StoreFolder, "*.sso").Length > 0));
    }

    /// <summary>
    /// Lets single sign-on be used again (after an explicit logon).
    /// </summary>
    public static void ResetUseOfSSO()
    {
      UseSSO = true;
    }
  }
}
