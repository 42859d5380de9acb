using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Win32;

using Dazzle.AppMonitor.Control;
using Dazzle.BaseClassLibrary;
using Dazzle.Install.Env;
using Registry = Microsoft.Win32.Registry;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.CustomMessageBox;
using System.Windows;
using System.Diagnostics;
using System.Threading;

namespace Dazzle.AppMonitor.Helper
{
  // Manages the automatic creation and deletion of file-type associations when we create a new centralised
  // StoreFront store.
  internal static class DefaultFTAHelper
  {
    // One time scan of existing extension keys and their values,
    // we want to know what's already in the keys for only dazzle's purpose
    private static List<string> defaultFTAsOnLocalMachine;

    public static string getProgName(string extension)
    {
      Tracer.FTA.Block("Enter DefaultFTAHelper:getProgName");

      // The first vale of HKEY_CLASSES_ROOT\.docx is something like Word.Document.12
      // And will open with a link to get the InstallLocation at HKEY_CLASSES_ROOT\Word.Document.12\shell\open\command
      // We need to append \DefaultIcon ourselves
      string progName = null;
      using (var key = Registry.ClassesRoot.OpenSubKey(@extension))
      {
        if (key != null)
        {
          try
          {
            progName = (key.GetValue(null)).ToString();
          }
          catch (Exception exp)
          {
            Tracer.FTA.Error(exp, "Error - ignore");
          }
        }
      }
      Tracer.FTA.Block("Exit DefaultFTAHelper:getProgName");
      return progName;
    }

    public static void createSubKeyDefaultIcon(string keyDefaultIcon, string extension, string installLocation)
    {
      Tracer.FTA.Block("Enter DefaultFTAHelper:createSubKeyDefaultIcon");

      // Add a default icon in case there isn't one
      // Make sure the DefaultIcon subkey exists
      using (var key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + keyDefaultIcon))
      {
        if (key != null)
        {
          key.CreateSubKey("DefaultIcon");
        }
      }

      // Open for writing
      using (var key = Registry.CurrentUser.CreateSubKey("Software\\Classes\\" + keyDefaultIcon + "\\DefaultIcon"))
      {
        if (key != null)
        {
          // The default value of DefaultIcon becomes the icon path passed in; extension is not
          // used.
          key.SetValue(null, installLocation);
        }
      }

      Tracer.FTA.Block("Exit DefaultFTAHelper:createSubKeyDefaultIcon");
    }

    public static string getInstallLocation()
    {
      Tracer.FTA.Block("Enter DefaultFTAHelper:getInstallLocation");

      string installLocation = null;
      // Read from HKLM; returns null when the client is not installed or the value is absent.
      using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro\Install\ICA Client"))
      {
        if (key != null)
        {
          try
          {
            installLocation = (key.GetValue("InstallFolder")).ToString();
          }
          catch (Exception exp)
          {
            Tracer.FTA.Error(exp, "Error - ignore");
          }
        }
      }
      Tracer.FTA.Block("Exit DefaultFTAHelper:getInstallLocation");
      return installLocation;
    }

    // Create HKCU Entries for File Type Associations for resources
    // with availableItem as true
    internal static void CreateDefaultFTAEntries(IGlobalState State)
    {
      // get default ftas on machine only once
      using (Tracer.FTA.Block("CreateDefaultFTAEntries"))
      {
        // Make sure we're supposed to be managing default file type associations.
        if (!Config.EnabledDefaultFTAs)
          return;

        Tracer.FTA.Trace("Get list of existing default FTAs");
        // Scanned once per process; later calls reuse and extend this cached list instead of
        // rescanning.
        if (defaultFTAsOnLocalMachine == null)
          defaultFTAsOnLocalMachine = InstallUtils.ScanRegistryForDefaultFTAs();

        Tracer.FTA.Trace("Get list of default FTAs needed");
        var FTAResourceList = new List<string>();
        foreach (IResource resource in State.Resources)
        {
          // Only resources from providers that refreshed successfully contribute extensions, so
          // stale lists do not add associations.
          if (resource.Provider != null &&
            resource.Provider.LastRefreshStatus == LastRefreshStatus.LastOK)
          {
            var resFileExtensions = resource.FileExtensions;
            if (resFileExtensions != null)
            {
              FTAResourceList.AddRange(resFileExtensions);
            }
          }
        }
        FTAResourceList = FTAResourceList.Distinct().ToList();

        // Has to be dirty if anything changes.
        var dirty = false;

        // Associations are only removed when every provider refreshed successfully.
        bool Is_Any_Provider_In_Error = false;
        foreach (var p in State.Providers)
        {
          if (p.LastRefreshStatus != LastRefreshStatus.LastOK)
          {
            Is_Any_Provider_In_Error = true;
            break;
          }
        }

        foreach (var fta in defaultFTAsOnLocalMachine.ToList())
        {
          var idx = FTAResourceList.IndexOf(fta);
          if (idx == -1)
          {
            // A failed provider may have hidden resources, so removal waits until all providers
            // succeed, to avoid dropping associations still needed.
            if (!Is_Any_Provider_In_Error)
            {
              Tracer.FTA.Trace("Remove default FTA for {0}", fta);
              InstallUtils.RemoveDefaultFileTypeAssociation(fta);
              defaultFTAsOnLocalMachine.Remove(fta);
              dirty = true;
            }
          }
          else
          {
            // Don't want to process this one again so remove it.
            FTAResourceList.RemoveAt(idx);
          }
        }

        // left over items require to be added to FTA
        if (FTAResourceList.Count > 0)
        {
          dirty = true;

          string defaultFTAProgram = DefaultFTAShortcut.DefaultFTAHelperProgram;
          String filePath = null;

          filePath = getInstallLocation();
          // Plain concatenation assumes the install folder ends with a separator; a null folder
          // yields just the relative icon path.
          filePath = filePath + @"SelfServicePlugin\Receiver.ico";

          foreach (string resExtension in FTAResourceList)
          {
            Tracer.FTA.Trace("Add default FTA for {0}", resExtension);
            InstallUtils.CreateDefaultFileTypeAssociation(resExtension, defaultFTAProgram);

            string progName = null;
            progName = getProgName(resExtension);
            // Only progids created by this app get a default icon; an extension key with no
            // default value has no progid.
            if (progName != null && progName.Contains("DazzleDefaultFTA"))
            {
              // bug fix for not having an icon for the program if one didn't exist
              createSubKeyDefaultIcon(progName, resExtension, filePath);
            }
          }

          InstallUtils.NotifyShellOfUpdate();
          // Keeps the cache in step with the registry so the next call does not add these again.
          defaultFTAsOnLocalMachine.AddRange(FTAResourceList);
        }

        if (dirty)
        {
          InstallUtils.Debounce_NotifyShellOfUpdate();
        }
      }
    }

    // The action may become skipping the normal dazzle launch for that file type (configurable)
    // If the user wishes to launch the selected file in an app other  than Dazzle
    // the user will not be shown any prompt
    // the action may also be to not record the use of the file-type and the app it launched in
    internal static bool UseDefaultFTA(string ext, string file)
    {
      using (Tracer.FTA.Block("UseDefaultFTA file={0}", file))
      {
        // Ask the user if they want to install the new app, if they say no, we're done here.
        bool proceedWithLaunch = true;

        // The question is asked only when this app is the current default handler; otherwise
        // launch proceeds silently.
        if (InstallUtils.DefaultFTAIsDazzle(ext))
        {
          Tracer.FTA.Trace("Ask user whether to use Dazzle to find an app");
          var response = MessageBoxProvider.ShowTopMost(string.Format(AMResource.DefaultFTAHelper_UseDazzleDialog, BrandingHelper.BrandingHelper.BrandName), MessageBoxButton.YesNo, MessageBoxImage.Question);
          Tracer.FTA.Trace("user response = {0}", response);
          if (response != MessageBoxResult.Yes)
            proceedWithLaunch = false;
        }

        if (proceedWithLaunch)
          return true;

        Action skipDazzleLaunch = () =>
        {
          // launch the file directly
          try
          {
            // reassociate the file with the default app - temporarily restore the previous association
            InstallUtils.RemoveDefaultFileTypeAssociation(ext);

            // the extra steps are in place to trap an exception and close the hung process if it occurs
            Process proc = System.Diagnostics.Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            if (proc != null)
              proc.WaitForExit(5000);
          }
          catch (Exception e)
          {
            Tracer.FTA.Error(e, "Error avoiding FTA launch");
          }
          finally
          {
            string defaultFTAProgram = DefaultFTAShortcut.DefaultFTAHelperProgram;
            InstallUtils.CreateDefaultFileTypeAssociation(ext, defaultFTAProgram);
          }
        };

        Tracer.FTA.Trace("Async invoke skip Dazzle launch");
        // Runs off the calling thread so the wait never blocks the UI; the caller gets false at
        // once.
        ThreadPool.QueueUserWorkItem(_ => skipDazzleLaunch());

        return false;
      }
    }
  }
}
