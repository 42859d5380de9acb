/*
 * Checks a pipe client by resolving its process ID to the path of the process's main module and
 * having the native helper validate that file's signature. It also forwards the two auto-update
 * policy queries to the native helper. Each method logs exceptions and turns them into a failure
 * value: false, AUTOUPDATE_ERROR or IntPtr.Zero.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Reflection;
using UpdaterService.Apis;
using UpdaterServiceUtility.Models;

namespace UpdaterService.Helpers
{
    public class UpdateValidator : IUpdateValidator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public bool ValidateClient(int clientProcessId)
        {
            try
            {
                // Throws if the process has exited or its main module cannot be read, and the
                // catch maps that to false.
                var clientFilePath = Process.GetProcessById(clientProcessId).MainModule.FileName;
                Log.Info($"Client file path: {clientFilePath}");

                return UpdateApis.ValidateSignature(clientFilePath);
            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while validating client.", ex);
                return false;
            }
        }

        public AUTOUPDATE_STATE GetAutoUpdateState(IntPtr policyInfo)
        {
            try
            {
                Log.Info("Getting the AutoUpdate State");
                // policyInfo is passed through unchanged, and the native call decides how it is
                // read.
                return UpdateApis.GetAutoUpdateState(policyInfo);

            } catch(Exception ex)
            {
                Log.Error("Error occurred while getting Auto Update State ",ex);
                return AUTOUPDATE_STATE.AUTOUPDATE_ERROR;
            }
        }

        public IntPtr GetSelectedUpdaterChannel()
        {
            try
            {
                Log.Info("Getting the AutoUpdate Channel Info");
                return UpdateApis.GetSelectedUpdaterChannel();

            }
            catch (Exception ex)
            {
                Log.Error("Error occurred while getting Auto Update State ", ex);
                return IntPtr.Zero;
            }
        }
    }
}
