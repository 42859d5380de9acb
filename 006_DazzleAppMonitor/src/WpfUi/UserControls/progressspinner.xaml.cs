/*
 * Animates the spinner by starting the twelve Fade1 to Fade12 storyboards one after another, one
 * every 50 ms, so a full turn takes 600 ms. The timer runs only while the control is visible.
 * Hiding or unloading it stops the timer and removes any storyboards still running.
 */
namespace Dazzle.AppMonitor.WpfUi.UserControls
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Media.Animation;
  using System.Windows.Threading;

  public partial class ProgressSpinner
  {
    private readonly IList<Storyboard> _storyboards = new List<Storyboard>(12);
    /// <summary>
    /// Marks which storyboards have been started, so Remove is only called on those.
    /// </summary>
    private readonly bool[] _runningStoryboards;

    /// <summary>
    /// Index of the storyboard the next tick starts. It wraps from 11 back to 0.
    /// </summary>
    private int nextFade = 0;

    #region Fields

    private readonly DispatcherTimer _timer;

    #endregion

    #region Constructors and Destructors

    public ProgressSpinner()
    {
      this.InitializeComponent();

      for (int i = 1; i <= 12; i++)
      {
        this._storyboards.Add((Storyboard)this.FindResource("Fade" + i));
      }

      this._runningStoryboards = new bool[this._storyboards.Count];

      this._timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.05) };
      this._timer.Tick += this.Tick;

      // Visibility changes and loading both run the same check, so the spinner runs whenever it is
      // on screen.
      this.IsVisibleChanged += (s, e) => this.StartStopTimer();
      this.Loaded += (s, e) => this.StartStopTimer();
      this.Unloaded += (s, e) => this.StopTimer();
    }

    #endregion

    #region Methods

    private void StartStopTimer()
    {
      if (this.IsVisible)
      {
        this.StartTimer();
      }
      else
      {
        this.StopTimer();
      }
    }

    /// <summary>
    /// Storyboards are only removed when the timer was running.
    /// </summary>
    private void StopTimer()
    {
      if (this._timer.IsEnabled)
      {
        this._timer.Stop();

        for (int i = 0; i < this._storyboards.Count; i++)
        {
          this.StopStoryboard(i);
        }
      }
    }

    private void StartTimer()
    {
      if (!this._timer.IsEnabled)
      {
        this._timer.Start();
      }
    }

    private void Tick(object sender, EventArgs e)
    {
      int fadeNdx = this.nextFade;
      this.StopStoryboard(fadeNdx);
      // The storyboard is removed before it starts again. Starting it as controllable (true) is
      // what allows Remove to work on it later.
      this._storyboards[fadeNdx].Begin(this, true);
      this._runningStoryboards[fadeNdx] = true;
      this.nextFade = (fadeNdx + 1) % this._storyboards.Count;
    }

    private void StopStoryboard(int fade)
    {
      if (!this._runningStoryboards[fade])
      {
        return;
      }

      this._storyboards[fade].Remove(this);
      this._runningStoryboards[fade] = false;
    }

    #endregion
  }

}
