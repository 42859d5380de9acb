using System;
using System.IO;
using System.Linq;
using Dazzle.AppMonitor.Control;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Install;
using Dazzle.Install.Env;
using Registry = Microsoft.Win32.Registry;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Dazzle.Logger;
using Microsoft.Win32;

namespace Dazzle.AppMonitor.Helper
{
  /// <summary>
  /// Helper functions for the installer. Performed on first run (may not be  as upgrade is pseudoinstall)
  /// </summary>
  public static class FirstRun
  {
    static void CleanFTAByPrefix(string prefix)
    {
      // SelfService 4.8 Case #246 Clean up all default FTA before removing keys which will destroy mapping info
      Installer installer = new Installer();
      // Per-extension errors are logged and the loop continues with the next extension.
      foreach (string fta in InstallUtils.ScanRegistryForDefaultFTAs())
      {
        try
        {
          RegUtils.DeleteHKCUValue(@"Software\Classes\" + fta, @"DazzleFTAChoice");
          installer.RemoveFileTypeAssociationByPrefix(fta, prefix);
        }
        catch (Exception exp)
        {
          Tracer.CleanUp.Error(exp, "failed to remove default fta for : {0}", fta);
        }
      }

      // Some file extensions which have more than one FTA associated have their HKCU associations removed
      // and the HKCU <FileExtension> key itself it removed - residual settings which may effecrt what happens
      // when we unregister.
      using (Tracer.CleanUp.Block("Scan Registry for Default FTA handler progid"))
      {
        try
        {
          using (RegistryKey classKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true))
          {
            // OpenSubKey returns null if Software\Classes is missing; the resulting exception is
            // caught below.
            foreach (string subKeyName in classKey.GetSubKeyNames())
            {
              if (subKeyName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
              {
                try
                {
                  classKey.DeleteSubKeyTree(subKeyName);
                }
                catch (Exception ex)
                {
                  Tracer.CleanUp.Error(ex, "Error - ignore");
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          Tracer.CleanUp.Error(ex, "Error - ignore");
        }
      }
    }






    public static void RemoveFTA_Dirty()
    {
      using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Classes", true))
        CleanClasses(k);
    }


    static void CleanClasses(RegistryKey k)
    {
      try
      {
        // Remove values
        foreach (string ext in k.GetSubKeyNames())
        {
          // Case-insensitive substring match: any subkey with "dazzle" anywhere in its name is
          // deleted whole and not descended into.
          if (ext.ToLower().Contains("dazzle"))
          {
            Tracer.Misc.Block("- Remove key " + k.Name + "\\" + ext);
            try
            {
              k.DeleteSubKeyTree(ext);
            }
            catch (Exception)
            {
              Tracer.Misc.Block("! failed to delete sub key"); // ignore
            }
            continue;
          }
          // Recurses through the whole Classes tree; a key that cannot be opened gives null, and
          // the failure is caught and logged by that call.
          CleanClasses(k.OpenSubKey(ext, true));
        }

        foreach (string valueName in k.GetValueNames())
        {
          if (valueName.ToLower().Contains("dazzle"))
          {
            Tracer.Misc.Block("- Remove " + k.Name + "\\" + valueName);
            try
            {
              k.DeleteValue(valueName);
            }
            catch (Exception)
            {
              Tracer.Misc.Block("! failed to delete value"); // ignore
            }
            continue;
          }
          // Case 105 - Change default application association when file has mulitple FTAs defined (many file types do)
          string value = k.GetValue(valueName) as string;
          // Values whose data mentions dazzle are removed too, so other handlers pointing at this
          // app are dropped.
          if (value != null && value.ToLower().Contains("dazzle"))
          {
            Tracer.Misc.Block("- Remove " + k.Name + "\\" + valueName);
            try
            {
              k.DeleteValue(valueName);
            }
            catch (Exception)
            {
              Tracer.Misc.Block("! failed to delete value"); // ignore
            }
          }
        }
      }
      catch (Exception ex)
      {
        Tracer.CleanUp.Error(ex, "Cleaning registry " + k.Name);
      }
    }

    // Remove all the tools and binaries of dazzle selfservice
    // This function is only used in the first run of 68.0.0.3
    static void deleteBinaries()
    {
      Tracer.Misc.Block("Enter First Run: deleteBinaries");

      // Each path is null when the item is absent, so only existing files and folders are deleted.
      string chooseAAppExe = binaryExist("Chooseanapplication.exe");
      string confiFile = binaryExist("Chooseanapplication.exe.config");
      string stubLibrary = binaryExist("LauncherStubLib.dll");

      string deLang = directoryExist("de");
      string esLang = directoryExist("es");
      string frLang = directoryExist("fr");
      string jaLang = directoryExist("ja");
      string koLang = directoryExist("ko");
      string znLang = directoryExist("zh-CN");
      string zhLang = directoryExist("zh-TW");
      string ruLang = directoryExist("ru");



      // delete dlls permanetly
      if (chooseAAppExe != null)
      {
        // Delete errors are not caught here and propagate to OnFirstRun's caller.
        File.Delete(chooseAAppExe);
      }

      if (confiFile != null)
      {
        File.Delete(confiFile);
      }
     
      if (stubLibrary != null)
      {
        File.Delete(stubLibrary);
      }
      
      // remove language pack
      if (deLang != null)
      {
        Directory.Delete(deLang, true);
      }

      if (esLang != null)
      {
        Directory.Delete(esLang, true);
      }

      if (frLang != null)
      {
        Directory.Delete(frLang, true);
      }

      if (jaLang != null)
      {
        Directory.Delete(jaLang, true);
      }

      if (koLang != null)
      {
        Directory.Delete(koLang, true);
      }

      if (ruLang != null)
      {
        Directory.Delete(ruLang, true);
      }

      if (znLang != null)
      {
        Directory.Delete(znLang, true);
      }

      if (zhLang != null)
      {
        Directory.Delete(zhLang, true);
      }

    }

    // find DazzleSelfService binaries
    // this function is called in old code of pre 68.0.0.3 to delete
    // unused stuff
    static string binaryExist(string binaryName)
    {
      // build the path to the file
      string userDesktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Obrotro\SelfService");
      string binaryPath = Path.Combine(userDesktop, binaryName);


      if (File.Exists(binaryPath))
      {
        return binaryPath;
      }

      return null;
    }

    // find DazzleSelfService directory 
    // this function is called in old code of pre 68.0.0.3 to delete
    // unused stuff
    static string directoryExist(string lang)
    {
      // build the path to the file
      string userDesktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Obrotro\SelfService");
      string directoryPath = Path.Combine(userDesktop, lang);

      if (Directory.Exists(directoryPath))
      {
        return directoryPath;
      }

      return null;
    }

    public static void OnFirstRun()
    {
      DazzleUsageRecord record = new DazzleUsageRecord(new LiveRegistry());

      if (record.IsFirstRun)
      {
        using (Tracer.Misc.Block("First Run"))
        {
          // Cleared before the work so a failure part way does not repeat first-run cleanup on the
          // next start.
          record.IsFirstRun = false;
          TechPreviewHelper.CleaupTechPreview();

          // Cleanup old PNA profile shortcuts
          Tracer.Misc.Trace("Delete Old PNA Shortcut");
          Cleanup.DeletePNAgentShortcuts();

          string _previousVersion = null;
          int PreviousVersionInt = -1;
          // Is a default FTA, is an upgrade, is an old version, is not a new protocol construct and 
          //  even after upgrade from the old version the client was not in default FTA mode.
          RegistryKey r = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro");
          if(r == null)
          {
            r = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro");
          }
          if (r != null)
          {
            var value = r.GetValue("PreviousVersion");
            if (value != null)
            {
              _previousVersion = value.ToString();
            }
          }

          if (_previousVersion != null)
          {
            string[] array = null;
            char[] splitchar = { '.' };
            array = _previousVersion.Split(splitchar);
            if (array != null)
            {
              // Only the major number is used, e.g. "12.3.0" gives 12; a non-numeric prefix
              // throws.
              PreviousVersionInt = Int32.Parse(array[0]);
            }
          }

          RegistryKey ftaRefreshKey = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\FtaRefresh");
          // condition1 PreviousVersionInt < 18 is for ignoring upgrade process from very latest version.
          // condition2 FTA refresh key does not exist, it can get created again in this case by the install process
          //            thus causing the check to be unreliable.
          if (binaryExist("Chooseanapplication.exe") != null &&
            _previousVersion != null && PreviousVersionInt < 18 && PreviousVersionInt != -1 && ftaRefreshKey == null)
          {
            Tracer.Misc.Block("Enter First Run: CleanFTAByPrefix");
            // cleanup old registry settings
            CleanFTAByPrefix(@"DazzleDefaultFTA");
            CleanFTAByPrefix(@"Dazzle.");
            Tracer.Misc.Block("Exit First Run: CleanFTAByPrefix");



            Tracer.Misc.Block("Enter First Run: RemoveFTA_Dirty");
            RemoveFTA_Dirty();
            Tracer.Misc.Block("Exit First Run: RemoveFTA_Dirty");

            deleteBinaries();

            string userDesktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Obrotro\SelfService");
            InstallUtils.NotifyShellOfUpdate();
            InstallUtils.NotifyShellOfUpdateRebrand(userDesktop);
          }
        }
      }
    }
  }
}
