/*
 * Logs a cloud-account provider off after a configured inactivity period. Reset restarts a main
 * timer for the configured minutes and, when that is at least five minutes, a toast timer three
 * minutes shorter, and records the provider's last active time. Logoff happens when the main timer
 * elapses, on resume from sleep, or at start when the stored last active time is older than the
 * timeout; each path goes through InitiateLogoff, which stops both timers before invoking the
 * OnTimerElapsed callback. Every step is gated by InactivityTimeoutConfigured, which re-reads the
 * provider property on each use.
 */
using System;
using System.Timers;
using Dazzle.Logger;
using Dazzle.Model;
using Microsoft.Win32;
using PushNotificationController;

namespace Dazzle.DeliveryServicesClient
{
  public class InactivityTimer
  {
    /// <summary>
    /// Values below one minute make InactivityTimeoutConfigured false, so no timer is ever started.
    /// </summary>
    const double minimumConfiguredInactivityTimeoutInMinutes = 1; // Matches admin portal validation
    /// <summary>
    /// Below this many minutes the toast timer is skipped, since it fires three minutes before the
    /// main timer.
    /// </summary>
    const double minimumTimeout = 5; // If the configured inactivity timeout is less than 5 minutes


    Timer timer, toastShowTimer;
    double interval;
    IProvider _parentProvider;
    IInactivityToastHandler inactivityToastHandler;
    string parentProviderITO => _parentProvider.GetProperty(Config.propertyInactivityTimeoutInMinutes);

    double getParentProviderITOInMinutes()
    {
      // A missing or unparsable property leaves the result at 0, which is under the one-minute
      // minimum and so counts as not configured.
      double.TryParse(parentProviderITO, out var itoInMinutes);
      return itoInMinutes;
    }
    // Returns true if the admin has configured an inactivity timeout value for a cloud account
    public bool InactivityTimeoutConfigured => timeoutEnabled && (_parentProvider.IsCloudAccount() == true) && (getParentProviderITOInMinutes() >= minimumConfiguredInactivityTimeoutInMinutes);
    /// <summary>
    /// Fixed at construction; when false, every timer, power-event and last-active path does
    /// nothing.
    /// </summary>
    readonly bool timeoutEnabled;
    Action<bool> elapsedEventHandler;
    Action showInactivityToastEventHandler;

    public InactivityTimer(IProvider parentProvider, IInactivityToastHandler toastHandler, Action<bool> OnTimerElapsed, Action showInactivityToastNotification, bool enabled)
    {
      timeoutEnabled = enabled;
      _parentProvider = parentProvider;
      inactivityToastHandler = toastHandler;
      elapsedEventHandler += OnTimerElapsed;
      showInactivityToastEventHandler += showInactivityToastNotification;

      if (InactivityTimeoutConfigured)
      {
        // Whether to listen for power events is decided once here; a timeout configured after
        // construction gets no resume handling.
        SystemEvents.PowerModeChanged += OnPowerModeChanged;
      }
    }

    /// <summary>
    /// The field keeps the disposed instance; Reset replaces it with a new timer.
    /// </summary>
    public void TimerCleanup()
    {
      // Sometimes beTimer.Stop() in Reset() isn't it releasing the resources related to Timer
      timer?.Stop();
      timer?.Dispose();
    }

    public void ToastTimerCleanUp()
    {
      toastShowTimer?.Stop();
      toastShowTimer?.Dispose();
    }

    /** This functions sets up the inactivity timer based on the Admin settings receieved as part of
     * overall workspace config and if the Enabled flag is set,sets up a timer only for cloud accounts
     */
    public void Reset()
    {
      try
      {
        if (InactivityTimeoutConfigured)
        {
          // Old timers are disposed before new ones are created, so handlers from a previous Reset
          // cannot also fire.
          TimerCleanup();
          ToastTimerCleanUp();

          inactivityToastHandler.ClearInactivityToastHistory(_parentProvider.GetStoreURL().Host, _parentProvider.FriendlyName);

          interval = Convert.ToDouble(_parentProvider.GetProperty(Config.propertyInactivityTimeoutInMinutes));
          // Example: 30 minutes gives 30 × 60 × 1000 = 1,800,000 ms.
          double msInterval= interval * 60 * 1000; //converting to ms

          SaveLastActiveTime();

          timer = new Timer(msInterval);
          // Hook up the Elapsed event for the timer. 
          timer.Elapsed += ElapsedHandler;
          // System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread;
          // InitiateLogoff stops it so logoff runs once.
          timer.Start();

          // Configurable Toast timeout needs to be atleast 5 minutes for us to show a Toast as the Toast is Stale for 3 minutes.
          if(interval >= minimumTimeout)
          {
            // Example: 30 minutes gives 1,800,000 − 180,000 = 1,620,000 ms, a toast at 27 minutes;
            // at exactly 5 minutes the toast comes after 2 minutes.
            toastShowTimer = new Timer(msInterval - (180 *1000)); //milliseconds to show notification
            toastShowTimer.Elapsed += ElapsedToastHandler;
            toastShowTimer.Start();
          }
        }
      }
      catch (Exception e)
      {
        Tracer.Misc.Trace($"InactivityTimer couldn't be initialised due to exception = {e}");
      }
    }

    private void ElapsedHandler(object sender, ElapsedEventArgs e)
    {
      Tracer.Misc.Trace("InactivityTimer disposed and tokens/cookies cleared for the provider");
      InitiateLogoff(false);
    }

    private void ElapsedToastHandler(object sender, ElapsedEventArgs e)
    {
      // Disposing first keeps the repeating timer from showing the toast more than once per Reset.
      ToastTimerCleanUp();
      Tracer.Misc.Trace("InactivityTimer toast timer disposed and show inactivity Toast notification handler invoked");
      showInactivityToastEventHandler?.Invoke();
    }

    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
    {
      switch (e.Mode)
      {
        case PowerModes.Resume:
          Tracer.Misc.Trace("InactivityTimer: OS is resuming from suspended state");
          OnResumptionFromSleepMode();
          break;
        case PowerModes.StatusChange:
          Tracer.Misc.Trace("InactivityTimer: There was a change relating to the power supply (weak battery, unplug, etc..)");
          break;
      }
    }

    private void OnResumptionFromSleepMode()
    {
      if (InactivityTimeoutConfigured)
      {
        var lastActiveTime = _parentProvider.LastActiveTime;
        // DateTime.MaxValue is treated as no recorded time; logoff needs strictly more than the
        // timeout, e.g. timeout 30 and last activity 31 minutes ago logs off, exactly 30 does not.
        if (lastActiveTime != DateTime.MaxValue && DateTime.Now - lastActiveTime > TimeSpan.FromMinutes(Convert.ToDouble(_parentProvider.GetProperty(Config.propertyInactivityTimeoutInMinutes))))
        {
          Tracer.Misc.Trace("InactivityTimer: Toast to be cleared and Log out the user immediately due to powermode");
          inactivityToastHandler.ClearInactivityToastHistory(_parentProvider.GetStoreURL().Host, _parentProvider.FriendlyName);
          // Logoff the user immediatley
          InitiateLogoff(false);
        }
      }
    }
    /// <summary>
    /// Both timers are stopped before the callback so nothing fires during or after logoff; the
    /// timer and resume paths pass false, while callers may pass true for an explicit logoff.
    /// </summary>
    public void InitiateLogoff(bool isExplicitLogoff = false)
    {
      ToastTimerCleanUp();
      TimerCleanup();
      elapsedEventHandler?.Invoke(isExplicitLogoff);
    }

    private void SaveLastActiveTime()
    {
      if (InactivityTimeoutConfigured)
      {
        // A failed write is only traced, so Reset still goes on to create the timers.
        try
        {
          _parentProvider.LastActiveTime = DateTime.Now;
          Tracer.Misc.Trace($"InActivityTimer : Saving last active time");
        }
        catch (Exception e)
        {
          Tracer.Misc.Trace($"InactivityTimer:Could not save last active time due to reg creation error: {e.Message}");
        }
      }
    }

    /// <summary>
    /// Uses the same stale-time test as resume, then stamps the last active time to now whether or
    /// not logoff is due, so an immediate second call returns false.
    /// </summary>
    public bool CheckIfItsTimeToLogOffOnStart()
    {
      bool doLogoff = false;

      if (InactivityTimeoutConfigured)
      {
        var lastActiveTime = _parentProvider.LastActiveTime;
        if (lastActiveTime != DateTime.MaxValue && DateTime.Now - lastActiveTime > TimeSpan.FromMinutes(Convert.ToDouble(_parentProvider.GetProperty(Config.propertyInactivityTimeoutInMinutes))))
        {
          doLogoff = true;
          Tracer.Misc.Trace("InactivityTimer: CheckIfItsTimeToLogOffOnStart true");
        }

        _parentProvider.LastActiveTime = DateTime.Now;
      }

      return doLogoff;
    }
  }
}
