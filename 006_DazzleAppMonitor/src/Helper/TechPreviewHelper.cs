/*
 * Removes leftover per-user registry and shortcut state. It deletes every site key under Sites
 * that has no ConfiguredByAdministrator value, drops the Cred subkey, then cleans Start menu items
 * and the empty program shortcut folder. All steps share one try block, so an exception at any
 * step is logged and the later steps are skipped.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using Dazzle.AppMonitor.Control;
using Dazzle.Logger;
using Dazzle.Model;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.BaseClassLibrary;

namespace Dazzle.AppMonitor.Helper
{
  internal class TechPreviewHelper
  {
    internal static void CleaupTechPreview()
    {
      using (Tracer.Misc.Block("CleanupTechPreview"))
      {
        try
        {
          // Purge any TechPreview subscription.
          using (var rooSites = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Sites", true))
          {
            if (rooSites != null)
            {
              var sites = rooSites.GetSubKeyNames();
              foreach (var s in sites)
              {
                bool IsTechPreviewSite = false;

                Tracer.Misc.Trace("Found site " + s);
                using (var rooSite = rooSites.OpenSubKey(s))
                {
                  // GetValue returns the null default when the value is absent, so only sites with
                  // no administrator-configured value are treated as tech preview sites.
                  if ((string)rooSite.GetValue("ConfiguredByAdministrator", null) == null)
                  {
                    Tracer.Misc.Trace("Is TechPreviewSite");
                    IsTechPreviewSite = true;
                  }
                }
                // The flag defers deletion until the using block has closed the site's own key
                // handle.
                if (IsTechPreviewSite)
                {
                  Tracer.Misc.Trace("Delete key {0}", s);
                  // DeleteSubKeyTree removes the site key together with any subkeys it has.
                  rooSites.DeleteSubKeyTree(s);
                }
              }
            }
          }

          // Purge any subscription cache
          using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle", true))
          {
            if (key != null)
            {
              // Passing false means a missing Cred key is ignored instead of throwing.
              key.DeleteSubKey("Cred", false);
            }
          }

          // Remove Start menu items
          Cleanup.CleanPrograms(true);

          // Remove any empty program shortcut folders
          Cleanup.CleanEmptyDir(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Obrotro Dazzle"));
        }
        catch (Exception ex)
        {
          // The exception is logged and not rethrown, so callers continue.
          Tracer.Misc.UninterestingError(ex, "Exception during CleanupTechPreview");
        }
      }
    }
  }
} 
