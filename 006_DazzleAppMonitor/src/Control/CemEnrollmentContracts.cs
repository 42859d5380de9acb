namespace Dazzle.AppMonitor.Control
{
    /// <summary>
    /// Tells whether this machine may be enrolled with device management.
    /// </summary>
    public interface ICemEnrollmentValidator
    {
        bool IsValid { get; }
    }

    /// <summary>
    /// Asks the user to confirm the enrolment.
    /// </summary>
    public interface IConfirmationDialogProvider
    {
        bool ShowConfirmationDialog(string message);
    }

    /// <summary>
    /// The device-management enrolment of the operating system.
    /// </summary>
    public interface IAutoEnrollHelper
    {
        bool IsDeviceManagement { get; }
        string TermsOfUseUri { get; }
        bool Initialize();
        bool GetMdmEnrollState();
        void EnrollWithMdmManagement();
    }
}
