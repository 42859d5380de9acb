using System;
using System.Collections.Generic;
using System.Linq;
using Analytics;
using Dazzle.Browsers;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;

namespace AccountConfig
{
    /// <summary>
    /// Moves a user from an on-premises store to the workspace store it names in its migration
    /// URL: the module shows the onboarding guide and the store's migration state advances.
    /// </summary>
    public class AccountMigration
    {
        private readonly ICallsToJavascript _callsToJs;

        public AccountMigration(ICallsToJavascript callsToJs)
        {
            _callsToJs = callsToJs;
        }

        /// <summary>
        /// The guide is due while the current store names a migration URL whose store is not added
        /// yet and the migration has not started.
        /// </summary>
        public bool IsMigrationOnboardingScreenRequired(IProvider currentProvider, IEnumerable<IProvider> providers)
        {
            if (currentProvider == null || currentProvider.WSMigrationStatus >= WSMigrationState.Active
                || !Uri.TryCreate(currentProvider.WSMigrationUrl, UriKind.Absolute, out Uri migrationUri))
            {
                return false;
            }
            return !providers.Any(p => Uri.TryCreate(p.ConfigURL, UriKind.Absolute, out Uri storeUri) && storeUri.Host == migrationUri.Host);
        }

        public void StartAccountMigrationWorkFlow(IEnumerable<IProvider> providers, IProvider currentProvider)
        {
            if (IsMigrationOnboardingScreenRequired(currentProvider, providers))
            {
                StartSFToWSMigration(currentProvider);
            }
        }

        public void StartSFToWSMigration(IProvider provider)
        {
            Tracer.AccountConfig.Trace("Starting migration of {0} to {1}", provider.ConfigURL, provider.WSMigrationUrl);
            provider.WSMigrationStatus = WSMigrationState.Active;
            _callsToJs.invokeScriptAsync("startAccountMigration", JsonConvert.SerializeObject(new { storeUrl = provider.ConfigURL, migrationUrl = provider.WSMigrationUrl }));
        }

        public void SendGAEventForSwitchStore(string storeUrl)
        {
            CtxAnalytics.GetAnalytics().LogEvent("AccountMigration", "switch_store", storeUrl, 1);
        }
    }
}
