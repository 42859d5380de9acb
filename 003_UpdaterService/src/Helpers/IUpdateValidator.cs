/*
 * Contract for checking a client process's signature and reading auto-update policy state and
 * channel.
 */
using System;
using UpdaterServiceUtility.Models;

namespace UpdaterService.Helpers
{
    public interface IUpdateValidator
    {
        bool ValidateClient(int clientProcessId);

        AUTOUPDATE_STATE GetAutoUpdateState(IntPtr policyInfo);

        IntPtr GetSelectedUpdaterChannel();
    }
}
