using System;
using System.Globalization;
using Dazzle;
using Microsoft.Win32;

namespace PreLaunch
{
    /// <summary>
    /// The daily pre-launch: its start time is the "StartTime" value ("HH:mm") of
    /// Software\Obrotro\Dazzle\PreLaunch (HKLM, then HKCU); the resources pre-launched since the
    /// last reset are the values of HKCU Software\Obrotro\Dazzle\PreLaunch\Executed.
    /// </summary>
    public static class PreLaunchConfig
    {
        public const string PreLaunchKey = Config.AnthemRegKey + @"\PreLaunch";
        public const string ExecutedKey = PreLaunchKey + @"\Executed";
        public const string StartTimeValue = "StartTime";

        public static bool PreLaunchIsEnabled
        {
            get { return Config.PreLaunchIsEnabled; }
        }

        public static void SetPreLaunchExecutedState(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ExecutedKey))
            {
                key.SetValue(name, 1, RegistryValueKind.DWord);
            }
        }

        public static void ResetAllPreLaunchExecutedState()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ExecutedKey, false);
        }

        /// <summary>
        /// True when pre-launch is on and today's start time is still ahead; secondsToStart is
        /// then the time until it.
        /// </summary>
        public static bool ProcessPreLaunchStuff(out double secondsToStart)
        {
            secondsToStart = 0;
            TimeSpan start;
            string value = ReadStartTime(Registry.LocalMachine) ?? ReadStartTime(Registry.CurrentUser);
            if (!PreLaunchIsEnabled || !TimeSpan.TryParseExact(value ?? "", @"hh\:mm", CultureInfo.InvariantCulture, out start))
            {
                return false;
            }
            secondsToStart = (DateTime.Today + start - DateTime.Now).TotalSeconds;
            return secondsToStart > 0;
        }

        private static string ReadStartTime(RegistryKey root)
        {
            using (RegistryKey key = root.OpenSubKey(PreLaunchKey, false))
            {
                return key == null ? null : key.GetValue(StartTimeValue) as string;
            }
        }
    }
}
