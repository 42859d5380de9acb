/*
 * Checks the saved-credential folder. HasAnyCreds(true) also counts SSO tickets. Flushing removes
 * every saved item and stops SSO tickets from counting until ResetUseOfSSO is called.
 */
using System.IO;
using Dazzle.Credentials;
using Xunit;

namespace Tests.Credentials
{
    public class CredManagerTests
    {
        // J008-01: flush all, tell whether any exist, reset the use of SSO.
        [Fact]
        public void FlushRemovesSavedCredentialsAndStopsSsoUntilReset()
        {
            // Points the static store folder at a temp folder, so the test works on its own files.
            CredManager.StoreFolder = Path.Combine(Path.GetTempPath(), "p015creds");
            Directory.CreateDirectory(CredManager.StoreFolder);
            // Flushes and resets first, so files from an earlier run cannot change the results.
            CredManager.FlushAllCreds();
            CredManager.ResetUseOfSSO();
            File.WriteAllText(Path.Combine(CredManager.StoreFolder, "store.sso"), "ticket");
            Assert.True(CredManager.HasAnyCreds(true));
            // A .sso file on its own counts only when SSO is included.
            Assert.False(CredManager.HasAnyCreds(false));

            File.WriteAllText(Path.Combine(CredManager.StoreFolder, "store.cred"), "secret");
            CredManager.FlushAllCreds();
            Assert.False(CredManager.HasAnyCreds(true));

            File.WriteAllText(Path.Combine(CredManager.StoreFolder, "store.sso"), "ticket");
            // After a flush, a new ticket is ignored until the reset below.
            Assert.False(CredManager.HasAnyCreds(true));
            CredManager.ResetUseOfSSO();
            Assert.True(CredManager.HasAnyCreds(true));
        }
    }
}
