/*
 * Temporarily removes a named Effect resource from one window and restores it after a delay. Init
 * must run first. SuspendEffects and ResumeEffects are counted, so the effect comes back only
 * after the last resume and once Config.EffectSuspendTime has passed since the suspension began.
 * With that time at zero, both calls do nothing.
 */
using Dazzle.Logger;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace Dazzle.AppMonitor.WpfUi
{
  public static class GraphicsGlitchAvoider
  {
    static DateTime SuspendEffectAt = DateTime.MinValue;

    static DispatcherTimer suspendEffectsTimer;
    static Window windowInstance;
    static string effectName;
    static Effect suspendedEffect;

    static int suspendCount = 0;

    public static void Init(Window window, string effect)
    {
      windowInstance = window;
      effectName = effect;
    }

    public static void SuspendEffects()
    {
      if (Config.EffectSuspendTime > TimeSpan.Zero)
      {
        ++suspendCount;
        if (suspendCount == 1)
        {
          Tracer.UI.Trace(Dazzle.Logger.TraceKind.Info, "Suspend Effects");

          if (suspendedEffect == null)
          {
            // The effect is captured only once and reused for every later restore.
            suspendedEffect = (Effect)windowInstance.Resources[effectName];
          }

          windowInstance.Resources[effectName] = null;

          SuspendEffectAt = DateTime.Now;

          // A new suspension cancels a restore that is still pending.
          if (suspendEffectsTimer != null)
          {
            suspendEffectsTimer.Stop();
          }
        }
      }
    }

    public static void ResumeEffects()
    {
      if (Config.EffectSuspendTime > TimeSpan.Zero)
      {
        --suspendCount;
        if (suspendCount == 0)
        {
          if (suspendEffectsTimer == null)
          {
            // Created once, on the window's dispatcher; its interval is read only here.
            suspendEffectsTimer = new DispatcherTimer(DispatcherPriority.Send, windowInstance.Dispatcher);
            suspendEffectsTimer.Tick += timer_Tick;
            suspendEffectsTimer.Interval = Config.EffectSuspendTime;
          }
          suspendEffectsTimer.Start();
        }
      }
    }

    static void timer_Tick(object sender, EventArgs e)
    {
      // Example with 500 ms: suspend at 0 and resume at 100, and the first tick at 600 restores
      // the effect; an earlier tick just waits for the next one.
      var elapsed = DateTime.Now - SuspendEffectAt;
      if (elapsed < Config.EffectSuspendTime)
      {
        return;
      }
      suspendEffectsTimer.Stop();

      Tracer.UI.Trace(Dazzle.Logger.TraceKind.Info, "Resume Effects");

      windowInstance.Resources[effectName] = suspendedEffect;

    }
  }
}
