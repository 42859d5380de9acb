using System;
using Dazzle.Logger;
using Dazzle.Model;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Keeps each store's signed-in user name current: after a launch, a refresh, or a change of
    /// the sign-in service's window.
    /// </summary>
    public class ConnectionStatusMonitor
    {
        private readonly IAuthManagerConnection authManagerConnection;
        private readonly IWritableGlobalState state;

        public ConnectionStatusMonitor(IAuthManagerConnection authManagerConnection, IWritableGlobalState state)
        {
            this.authManagerConnection = authManagerConnection;
            this.state = state;
        }

        /// <summary>
        /// Asks the store who is signed in, without a sign-in prompt; no answer leaves the name as it is.
        /// </summary>
        public void RefreshConnectionStatus(IProvider provider)
        {
            if (provider == null || !provider.Enabled)
            {
                return;
            }
            try
            {
                UserInfo user = provider.GetUserInfo(false);
                if (user != null && !string.IsNullOrEmpty(user.DisplayName))
                {
                    provider.UserName = user.DisplayName;
                }
            }
            catch (Exception e)
            {
                Tracer.Controller.Error(e, "RefreshConnectionStatus failed for {0}", provider);
            }
        }
    }
}
