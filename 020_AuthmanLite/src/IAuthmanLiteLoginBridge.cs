using System.Linq;

namespace AuthmanLite
{
    /// <summary>
    /// Methods to be used for bridging communication from the AML html login page to the AML application
    /// </summary>
    public interface IAuthmanLiteLoginBridge
    {
        /// <summary>
        /// Called by AML login page when the user has completed login
        /// Calls externally to window.com.obrotro.authmanlite.exitWebview()
        /// </summary>
        /// <param name="stateContext">Stores information which helps in AML context</param>
        void obrotroExitWebview(string stateContext);
        /// <summary>
        /// Gets the device id from javascript. Used to uniquely identify this device per login.
        /// </summary>
        /// <param name="callbackId">Id used to map back from js back to javascript</param>
        void getDeviceId(ulong callbackId);

        /// <summary>
        /// Method called by AML login page to save the device id created by AML
        /// </summary>
        /// <param name="callbackId"></param>
        /// <param name="deviceId"></param>
        void saveDeviceId(ulong callbackId, string deviceId);
    }
}
