/*
 * Contract for removing update leftovers, depending on whether updater processes run.
 */
namespace UpdaterService.Helpers
{
    public interface ICleanUp
    {
        void CleanupUpdateBinariesAndRegistry(bool isUpdaterProcessesRunning);
    }
}
