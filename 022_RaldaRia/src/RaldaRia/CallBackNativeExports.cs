/*
 * Defines status codes for the download, install and updater-check phases. Only the first member
 * of each enum has an explicit value, and the rest count up by one.
 */
using RaldaRia.Helpers;

namespace RaldaRia
{
    /// <summary>
    /// Download Status
    /// </summary>
    public enum DOWNLOAD_STATUS
    {
        DOWNLOAD_STARTED = 0,
        DOWNLOAD_PROGRESS,
        DOWNLOAD_CANCELLED,
        DOWNLOAD_COMPLETED,
        DOWNLOAD_RETRY,
        DOWNLOAD_ERROR_NETWORK_LOST,
        DOWNLOAD_ERROR_UNEXPECTED,
        DOWNLOAD_NONE,
        DOWNLOAD_VALIDATION_FAILED,
        /// <summary>
        /// Counting from DOWNLOAD_STARTED = 0, this is 9, so inserting a member above it shifts its
        /// value.
        /// </summary>
        DOWNLOAD_ALREADY_COMPLETED
    }

    /// <summary>
    /// Install Status
    /// </summary>
    public enum INSTALL_STATUS
    {
        INSTALL_STARTED = 0,
        INSTALL_PROGRESS,
        INSTALL_COMPLETED_SUCCESS,
        INSTALL_RETRY,
        INSTALL_COMPLETED_FAILED,
        INSTALL_ERROR_UNEXPECTED,
        INSTALL_CANCELLED,
        INSTALL_NONE,
        /// <summary>
        /// Implicitly 8, one after INSTALL_NONE at 7.
        /// </summary>
        INSTALL_VALIDATION_FAILED
    }

    /// <summary>
    /// Updater host check status
    /// </summary>
    public enum UPDATER_CHECK_STATUS
    {
        UPDATER_CHECK_COMPLETED_SUCCESS = 0,
        UPDATER_CHECK_COMPLETED_ERROR,
        UPDATER_CHECK_CANCELLED,
        UPDATER_CHECK_NONE
    }
}
