/*
 * Gives VPN and network statuses fixed hexadecimal codes: zero for success, 0x70 to 0x82 for
 * status messages, 0x83 to 0x92 for errors, and 0x93 and 0x94 for clientless launch results.
 */
namespace Dazzle.Launcher
{
    /// <summary>
    /// No underlying type is given, so the values are int, and the 0x and 0X prefixes mean the
    /// same.
    /// </summary>
    public enum VPNStatus
    {
        // success.
        AR_STATUS_SUCCESS = 0x00000000,

        // AR status messages.
        AR_STATUS_VPN_STARTED = 0x00000070,
        AR_STATUS_VPN_CONNECTED = 0x00000071,
        AR_STATUS_VPN_DISCONNECTED = 0x00000072,
        AR_STATUS_VPN_ERROR = 0X00000073,
        AR_STATUS_VPN_NOT_CONFIGURED = 0x00000074,
        AR_STATUS_VPN_NO_CREDENTIALS = 0X00000075,
        AR_STATUS_VPN_LAUNCHED = 0X00000076,
        AR_STATUS_VPN_EXITED = 0X00000077,

        AR_STATUS_NETWORK_ALIVE = 0X00000080,
        AR_STATUS_NETWORK_DEAD = 0X00000081,

        /// <summary>
        /// This status message comes after the network codes at 0x82, one below the first error
        /// code.
        /// </summary>
        AR_STATUS_VPN_ALREADY_CONNECTED = 0X00000082,

        // AR error statuses.
        AR_STATUS_VPN_ERROR_INVALID_INPUT = 0X00000083,
        AR_STATUS_VPN_ERROR_NOT_INSTALLED = 0X00000084,
        AR_STATUS_VPN_ERROR_NOT_LAUNCHED = 0X00000085,
        AR_STATUS_VPN_ERROR_PORT_NOT_DETECTED = 0X00000086,
        AR_STATUS_VPN_ERROR_LOGIN_FAILED = 0X00000087,
        AR_STATUS_VPN_ERROR_LOGIN_REPLY_INVALID = 0X00000088,
        AR_STATUS_VPN_ERROR_MEMORY_ERROR = 0X00000089,
        /// <summary>
        /// The codes jump from 0x89 to 0x90 here, so 0x8A through 0x8F have no name.
        /// </summary>
        AR_STATUS_VPN_ERROR_PROXY_AUTH_FAILED = 0X00000090,
        AR_STATUS_VPN_ERROR_CREDENTIALS_INVALID = 0X00000091,
        AR_STATUS_VPN_ERROR_UNKNOWN = 0X00000092,

        // In case of legacy application launch/high speed application launch.
        AR_STATUS_VPN_CLIENTLESS_SUCCESS = 0X00000093,
        AR_STATUS_VPN_CLIENTLESS_ERROR = 0X00000094
    }
}
