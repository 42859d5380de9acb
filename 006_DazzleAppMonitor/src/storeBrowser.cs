using Dazzle.Logger;
using System;
using System.Collections.Generic;
using Dazzle.AppMonitor.Control;
using Analytics;
using Dazzle.BaseClassLibrary.Utility;
using System.Linq;



namespace Dazzle.AppMonitor
{
    /// <summary>
    /// Handles store command-line switches; args and i are passed by ref because cases consume
    /// following values and append new ones.
    /// </summary>
    internal static class StoreBrowser
    {
        /// <summary>
        /// Store name.
        /// </summary>
        /// <param name="args">
        /// Argument list.
        /// </param>
        /// <param name="i">
        /// Index into list.
        /// </param>
        /// <returns>
        /// Command line to drive the system.
        /// </returns>
        public static CommandLine ProcessStoreBrowseCommandLine(ref IList<string> args, ref int i)
        {
            // Switches are matched case-insensitively; the value arguments keep their case.
            string arg = args[i].ToLower();
            try
            {
                switch (arg)
                {
                    case "-a": // Add store
                        Tracer.StoreBrowse.Trace("StoreBrowse: -a adding store " + args[i + 1]);
                        CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_STOREBROWSE,
                            CtxAnalyticsConst.ACTION_STOREBROWSE_CMD,
                            arg,
                            1);
                        // The URL is moved from after the switch to the end of the list, following
                        // a generated unique store name, which is the layout CreateProvider reads.
                        string newprocessedURL = args[i + 1];
                        args.RemoveAt(i + 1); //Remove the URL value.
                        List<string> storeNames = new List<string>();
                        Controller.GetAllStoreNames(ref storeNames);

                        var store_name = "Store";
                        // Adding "Store" when a store of that name exists yields a different
                        // unique name, so repeated -a calls do not collide.
                        store_name = ConfigUtils.EnsureStoreNameIsUnique(store_name, storeNames);
                        args.Add(store_name);
                        args.Add(newprocessedURL);

                        Program.CreateProvider(args, i);
                        break;

                    case "-d":  // Delete store, named from the enumerated list of stores
                        Tracer.StoreBrowse.Trace("StoreBrowse: -d delete provider");
                        CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_STOREBROWSE,
                            CtxAnalyticsConst.ACTION_STOREBROWSE_CMD,
                            args[i],
                            1);
                        // Advances past the URL so the caller resumes after the consumed value.
                        i++;
                        DBController.DeleteProviderByStoreUrl(args[i], true, false);
                        break;

                    case "-q":  // Push resource to Settings (named resource of named store),
                        //  then allow launch manager to continue as if given - launch resource <settings name> -init 
                        Tracer.StoreBrowse.Trace("StoreBrowse: -q quicklaunch resource");
                        CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_STOREBROWSE, CtxAnalyticsConst.ACTION_STOREBROWSE_LAUNCH_CMD, arg, 1);
                        string resourceName = args[i + 1];
                        string resourceURL = args[i + 2];
                        
                        // fail only in the specific case that the store is not found or resource missing.
                        // the launch manager will be allowed to continue in all other cases.
                        if (!Controller.IsResourcePresent(resourceName, resourceURL))
                        {
                            Tracer.StoreBrowse.Trace("StoreBrowse: " + resourceName + " not present in Store " + resourceURL + " ");
                        }
                        else
                        {
                            // The URL is removed before the name so that index i+1 still points at
                            // the name when it is removed.
                            args.RemoveAt(i + 2);   // remove the URL
                            args.RemoveAt(i + 1);   // remove the value (resource name)
                            args.Add("-init");      // allow the launch manager args to make sense
                            args.Add("-launch");    // after extracting the store config
                            args.Add("-name");
                            args.Add(resourceName);
                        }
                        break;

                    case "-launch": // Ica file to be downloaded and saved
                        Tracer.StoreBrowse.Trace("StoreBrowse: -launch Ica file to be downloaded and saved");
                        CtxAnalytics.GetAnalytics().LogEvent(CtxAnalyticsConst.CATEGORY_STOREBROWSE,
                            CtxAnalyticsConst.ACTION_STOREBROWSE_LAUNCH_CMD,
                            arg,
                            1);
                        args.Add("-isIcaFileTobeSaved");
                        // Only this case returns a launch command; every other path falls through
                        // to a None command.
                        return new CommandLine(CommandLineAction.Launch, RestOfList(args, i));

                    case "-e":    // Enumerate resources from arg specified config json
                        Tracer.StoreBrowse.Trace("StoreBrowse: -e Enumerates resources writing details to json file");
                        i++;
                        string enumeratedResources = Controller.GetResourceDetails(args[i].ToString());
                        i++;
                        string outputPath = string.Empty;
                        try
                        {
                            // A missing output path throws here and is left empty, which
                            // WriteDetailsToFile receives as is.
                            outputPath = args[i].ToString();
                        }
                        catch { }
                        WriteToFile.WriteDetailsToFile(outputPath, enumeratedResources, Config.JsonResourceFile);
                        break;

                    case "-liststore":  //Enumerate stores added by user
                        Tracer.StoreBrowse.Trace("StoreBrowse: -liststore lists the stores details that are added users");
                        string storeResources = Controller.GetAllProviderConfigUrls();
                        i++;
                        string storeOutputPath = string.Empty;
                        try
                        {
                            storeOutputPath = args[i].ToString();
                        }
                        catch { }
                        WriteToFile.WriteDetailsToFile(storeOutputPath, storeResources, Config.StoreDetails);

                        break;

                    default:    
                        Tracer.StoreBrowse.Trace($"Store Browse compatibility mode not a valid command line.");
                        break;
                }
            }
            catch (Exception e)
            {
                // Any out-of-range index, for example a switch given without its value, ends here
                // and yields a None command.
                Tracer.StoreBrowse.Error(e, $"Not a valid command line. Arguments not passed properly. args passed: {string.Join(" ", args)}");
            }
            return new CommandLine(CommandLineAction.None, null);
        }

        private static string[] RestOfList(IList<string> args, int from)
        {
            // The arguments from 'from' on, then "storebrowse".
            string[] result = new string[args.Count - from + 1];
            for (int i = from; i < args.Count; i++)
            {
                result[i - from] = args[i];
            }
            result[result.Length - 1] = "storebrowse";
            return result;
        }
    }
}
