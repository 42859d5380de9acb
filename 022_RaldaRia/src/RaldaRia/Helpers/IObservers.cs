/*
 * Observer contract that takes a window handle and silent auto-update status notifications.
 */
using System;
using UpdaterServiceUtility.Models;

namespace RaldaRia.Helpers
{
    public interface IObservers
    {
        void Register(IntPtr handle);

        void Notify(SilentAuStatus status);
    }
}
