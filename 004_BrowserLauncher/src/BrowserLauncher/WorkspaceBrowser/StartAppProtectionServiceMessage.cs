/*
 * A payload-free message: the base class serializes only its messageId, StartAppProtectionService.
 */
namespace BrowserLauncher.WorkspaceBrowser
{
    // A StartAppProtectionServiceMessage message is sent from browser to SSP to ask SSP to start APS
    public class StartAppProtectionServiceMessage : BrowserMessage
    {
        public StartAppProtectionServiceMessage() : base(BrowserMessageId.StartAppProtectionService)
        {
        }
    }
}
