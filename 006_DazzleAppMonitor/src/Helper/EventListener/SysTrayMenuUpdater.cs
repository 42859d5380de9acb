/*
 * Tells the Receiver whether web/SaaS app entitlement applies. The value comes either from a
 * store-switch event or is computed for the current store. For a cloud store it needs an NGS
 * policy URL; for an on-prem store it needs a secure browser policy URL and CEB enabled for
 * on-prem.
 */
using System;
using Dazzle.AppMonitor.Control;

namespace Dazzle.AppMonitor.Helper.EventListener
{
    class SysTrayMenuUpdater
    {
        public static void SysTrayMenuUpdate(Object sender, EventArgs args)
        {
            // The args must be StoreSwitchEventArgs. Any other type makes the cast null and the
            // property read throw.
            SyncWebSaasAppEntitlementStatusWithReceiver((args as Shared.StoreSwitchEventArgs).IsWebSaasAppEntitlement);
        }

        public static void UpdateMenuForCurrentStore()
        {
            var isWebSaasAppEntitlement = false;
            // With no current provider the check is not true, so the on-prem branch runs, and its
            // null-conditional calls give false.
            if (Controller.getCurrentProvider()?.IsCloudAccount() == true)
            {
                // For Cloud Stores, we use the NgsPolicyURL of the current provider.
                isWebSaasAppEntitlement = Controller.getCurrentProvider()?.GetNgsPolicyURL() != null;
            }
            else
            {
                // For OnPrem Stores, we use the secure browser policy url.
                isWebSaasAppEntitlement = Controller.getCurrentProvider()?.GetSecureBrowserPolicyUrl() != null 
                                          && BrowserLauncher.CtxBrowserHelper.IsCEBEnabledForOnPrem();
            }
            Receiver.SyncWebSaasAppEntitlementStatus(isWebSaasAppEntitlement);
        }

        private static void SyncWebSaasAppEntitlementStatusWithReceiver(bool isWebSaasAppEntitlement)
        {
            Receiver.SyncWebSaasAppEntitlementStatus(isWebSaasAppEntitlement);
        }
    }
}
