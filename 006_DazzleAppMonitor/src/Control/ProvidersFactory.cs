/*
 * Gives the controller's current provider through IProvidersFactory, so callers can depend on the
 * interface.
 */
using Dazzle.Model;

namespace Dazzle.AppMonitor.Control
{
    public class ProvidersFactory : IProvidersFactory {
        public IProvider GetCurrentProvider()
        {
            return Controller.getCurrentProvider();
        }
    }
}
