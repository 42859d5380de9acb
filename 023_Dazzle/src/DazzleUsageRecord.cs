/*
 * Tracks whether the current user has run the application since it was installed, using registry
 * values. The install date is read from the local-machine key, falling back to the current-user
 * key, and each user has a FirstRunInstalledDate marker. IsFirstRun compares the two. Setting it
 * false copies the install date into the marker; setting it true blanks the marker, so the next
 * read reports a first run.
 */
using System;

using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Registry;

namespace Dazzle
{
    public class DazzleUsageRecord
    {
        private readonly IRegistry Registry;

        public DazzleUsageRecord (IRegistry registry)
        {
            Registry = registry;
        }

       /// <summary>
       /// With an install date, it is a first run when the marker differs from that date, so a
       /// newly written install date counts as a first run again. Without an install date, only a
       /// missing or empty marker counts.
       /// </summary>
       public bool IsFirstRun
       {
           get
           {
               if (!string.IsNullOrEmpty(DateInstalledInReg))
               {
                   return (DateInstalledInReg != FirstRunInstalledDate);
               }
               else
               {
                   return string.IsNullOrEmpty(FirstRunInstalledDate);
               }
           }

           set
           {
               if (value)
               {
                   FirstRunInstalledDate = "";

               }
               else
               {
                   if (!string.IsNullOrEmpty(DateInstalledInReg))
                   {
                       FirstRunInstalledDate = DateInstalledInReg;
                   }
                   else
                   {
                       // With no install date the current time is stored. The getter's branch for
                       // that case only checks that the marker is non-empty.
                       FirstRunInstalledDate = DateTime.Now.ToString();
                   }
               }
           }
       }

        /// <summary>
        /// Read errors, including a value that is not a string, are traced, and the value read so
        /// far is returned, which may be null.
        /// </summary>
        private string DateInstalledInReg
        {
            get
            {
                string date = null;

                try
                {
                    using (IRegistryKey rkHKLM = Registry.LocalMachine.OpenSubKey("Software\\Obrotro\\Dazzle"))
                    {
                        if (rkHKLM != null)
                        {
                            date = (string)rkHKLM.GetValue("DateInstalled", null);
                        }
                    }
                    if (string.IsNullOrEmpty(date))
                    {
                        using (IRegistryKey rkHKCU = Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle"))
                        {
                            if (rkHKCU != null)
                            {
                                date = (string)rkHKCU.GetValue("DateInstalled", null);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Misc.Trace("Error while reading DateInstalled regKey: " + ex.Message);
                }

                return date;
            }
        }

        /// <summary>
        /// The getter has no exception handling, so a failing registry read reaches the caller of
        /// IsFirstRun.
        /// </summary>
        private string FirstRunInstalledDate
        {
            get
            {
                using (IRegistryKey rkHKCU = Registry.CurrentUser.OpenSubKey("Software\\Obrotro\\Dazzle"))
                {
                    if (rkHKCU != null)
                    {
                        return (string)rkHKCU.GetValue("FirstRunInstalledDate", null);
                    }
                }
                return null;
            }

            // CreateSubKey opens the key, creating it if absent. A failure is recorded as a
            // crash-report breadcrumb and then rethrown.
            set
            {
                try
                {
                    using (IRegistryKey rkHKCU = Registry.CurrentUser.CreateSubKey("Software\\Obrotro\\Dazzle"))
                    {
                        if (rkHKCU != null)
                        {
                            rkHKCU.SetValue("FirstRunInstalledDate", value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SentryCrashReportingHelper.SentryCrashReporting.AddBreadCrumb("Error occurred when trying to CreateSubKey - Software\\Obrotro\\Dazzle, Message - " + ex.Message.ToString(), "SelfService", SentryCrashReportingHelper.SentryCrashReporting.BreadcrumbLevel.Error);
                    throw;
                }
            }
        }
    }
}
