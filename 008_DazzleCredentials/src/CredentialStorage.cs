using System.IO;

namespace Dazzle.Credentials
{
  /// <summary>
  /// Passwords saved as files ("*.cred") under a folder: by default the credential store's.
  /// </summary>
  public static class CredentialStorage
  {
    /// <summary>
    /// Deletes the saved passwords of the credential store.
    /// </summary>
    public static void ScrubAllStoredCredentials()
    {
      ScrubAllStoredCredentials(CredManager.StoreFolder);
    }

    /// <summary>
    /// Deletes the saved passwords anywhere under the folder.
    /// </summary>
    public static void ScrubAllStoredCredentials(string folder)
    {
      if (Directory.Exists(folder))
      {
        foreach (string file in Directory.GetFiles(folder, "*.cred", SearchOption.AllDirectories))
        {
          File.Delete(file);
        }
      }
    }
  }
}
