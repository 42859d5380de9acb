/*
 * Checks whether this machine should be offered device-management (MDM) enrollment and, if so,
 * runs the enrollment flow on a background thread. The validator requires all three of the
 * following: a non-server OS at Windows 10 or later, admin rights, and the auto-enroll toggle. The
 * controller then works through the injected helper in order: initialize, stop if already
 * enrolled, stop if management is not required, ask the user, then enroll. The dialog provider
 * moves itself onto the UI dispatcher when called from another thread, so the worker thread can
 * ask for confirmation directly.
 */
using System;
using System.Threading;
using Analytics;
using Dazzle.AppMonitor.Helper;
using Dazzle.AppMonitor.WpfUi.Windows.DeviceEnrollment;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.Control
{
    public class CemEnrollmentValidator : ICemEnrollmentValidator
    {
        public bool IsValid
        {
            get
            {
                // Windows Server is excluded even when its version is 10 or later.
                var isWindows10OrLater = ConfigUtils.IsWindows10OrLater() && !ConfigUtils.IsWindowsServer();
                var isAdmin = ConfigUtils.IsAdmin();
                var isMDMAutoEnrollToggleOn = ConfigUtils.IsMdmAutoEnrollToggleOn();

                Tracer.Misc.Trace($"StartEnrollmentThread, isWindows10OrLater={isWindows10OrLater}, isAdmin={isAdmin}, isMDMAutoEnrollToggleOn={isMDMAutoEnrollToggleOn}");
                // Each flag is traced above before the combined result is returned, so a refusal
                // can be traced to the condition that failed.
                return isWindows10OrLater && isAdmin && isMDMAutoEnrollToggleOn;
            }
        }
    }

    public class CemEnrollmentConfirmationDialogProvider : IConfirmationDialogProvider
    {
        public bool ShowConfirmationDialog(string message)
        {
            var globalState = Controller.State;
            // If State or its Dispatcher is null, no marshalling happens and the dialog is built
            // on whatever thread called this method.
            if (globalState?.Dispatcher != null && !globalState.Dispatcher.CheckAccess())
            {
                // Invoke blocks the calling thread until the re-entered call, now on the
                // dispatcher thread, returns the user's answer.
                return (bool)globalState.Dispatcher.Invoke(() => ShowConfirmationDialog(message));
            }

            var dialog = new DeviceEnrollment(message)
            {
                Owner = globalState?.MainWindow,
            };

            // ShowDialog returns null when no result was set, and this counts as a refusal.
            return dialog.ShowDialog() ?? false;
        }
    }

    public class CemEnrollmentController
    {
        private readonly ICemEnrollmentValidator _validator;
        private readonly IAutoEnrollHelper _autoEnrollHelper;
        private readonly IConfirmationDialogProvider _dialogProvider;

        public CemEnrollmentController(ICemEnrollmentValidator validator, IAutoEnrollHelper autoEnrollHelper, IConfirmationDialogProvider dialogProvider)
        {
            _validator = validator;
            _autoEnrollHelper = autoEnrollHelper;
            _dialogProvider = dialogProvider;
        }

        /// <summary>
        /// The gate is checked on the caller's thread, so no thread is created when enrollment does
        /// not apply.
        /// </summary>
        public void StartEnrollmentThread()
        {
            if (!_validator.IsValid)
                return;

            Tracer.Misc.Trace("On Windows 10, starting MDM enrollment thread.");

            // The steps must stay in this order: the helper is initialized before its enroll state
            // and policy flags are read, and the user is asked only after both checks pass.
            var thread = new Thread(() =>
            {
                try
                {
                    if (!_autoEnrollHelper.Initialize())
                    {
                        Tracer.Misc.Error("Something went wrong when Initializing, exiting MDM thread");
                        return;
                    }

                    if (_autoEnrollHelper.GetMdmEnrollState())
                    {
                        Tracer.Misc.Trace("Windows 10 was already registered with MDM management, exiting MDM thread");
                        return;
                    }

                    if (!_autoEnrollHelper.IsDeviceManagement)
                    {
                        Tracer.Misc.Trace("Windows 10 enrollment is not required by IT Administrator, exiting MDM thread");
                        return;
                    }

                    // TermsOfUseUri is passed as the dialog message. A false answer ends the
                    // thread without enrolling and without logging the analytics event.
                    var userConfirmed = _dialogProvider.ShowConfirmationDialog(_autoEnrollHelper.TermsOfUseUri);
                    if (userConfirmed)
                    {
                        CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_GALRIZO_USAGE, CtxAnalyticsConst.ACTION_GALRIZO_AUTO_ENROLL_USAGE, CtxAnalyticsConst.LABEL_USER_CHOOSE_ENROLL, 1);
                        Tracer.Misc.Trace("Enrolling Windows 10 to CEM.");

                        _autoEnrollHelper.EnrollWithMdmManagement();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the helper, dialog or analytics is logged and swallowed
                    // so it does not escape the thread, and the exit trace below still runs.
                    Tracer.Misc.Error("Something went wrong when enrolling with MDM management: {0}", ex.Message);
                }
                Tracer.Misc.Trace("On Windows 10, exiting MDM enrollment thread.");
            })
            {
                // As a background thread, it does not keep the process alive at shutdown.
                IsBackground = true
            };

            // The apartment state has to be set before Start. The thread shows a WPF dialog when
            // no dispatcher is available, and WPF requires STA for that.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
    }
}
