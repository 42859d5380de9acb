using Dazzle.AppMonitor.Control;
using Dazzle.Model;

namespace Dazzle.AppMonitor.Helper
{
    /// <summary>
    /// The controller calls the store configuration makes, so tests can put their own in place.
    /// </summary>
    public interface IControllerStub
    {
        IProvider AddNewProvider(string name, string configUrl, bool? enabledUserOverride, bool enabledByAdmin, string fromAdmin,
            string description, string serviceRecordId, bool isCloudAccount, bool isCustomPortal);
    }

    public class ControllerStub : IControllerStub
    {
        public IProvider AddNewProvider(string name, string configUrl, bool? enabledUserOverride, bool enabledByAdmin, string fromAdmin,
            string description, string serviceRecordId, bool isCloudAccount, bool isCustomPortal)
        {
            return Controller.AddNewProvider(name, configUrl, enabledUserOverride, enabledByAdmin, fromAdmin, description, serviceRecordId, isCloudAccount, isCustomPortal);
        }
    }
}
