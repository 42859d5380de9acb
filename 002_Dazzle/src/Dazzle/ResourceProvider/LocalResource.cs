using Dazzle.Model;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Dazzle.Logger;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// This models a locally installed resource. It cannot be unsubscribed or installed, and it
    /// always reports that a suitable client is present.
    /// </summary>
    public sealed class LocalResource : ResourceBase
    {
        public override string ToString()
        {
            return "LocalResource(" + RID + ")";
        }

        readonly string _rid;
        Model.IProvider _provider;

        public LocalResource(Model.IProvider provider, string rid, SubscriptionState state, string friendlyName,
            string description, string imageFile, string displayOrder, string regKey,
            string launchCommand, bool showOnDesktop, bool showOnStartmenu, string startmenufolder, string resourceKey, string launchPreference, bool leaseSupported, string leaseType, double leaseVersion)
        {
            // An empty or null displayOrder leaves DisplayOrder unset.
            State = state;
            _provider = provider;
            _rid = rid;
            FriendlyName = friendlyName;
            Description = description;
            ShowOnDesktop = showOnDesktop;
            ShowOnStartmenu = showOnStartmenu;
            StartmenuFolder = startmenufolder;
            _origImageFile = imageFile;
            ResourceKey = resourceKey;
            LaunchPreference = launchPreference;
            LeaseSupported = leaseSupported;
            LeaseType = leaseType;
            LeaseVersion = leaseVersion;
            if (!string.IsNullOrEmpty(displayOrder))
                DisplayOrder = new OrderMarker(displayOrder);

            // Local resources are always able to be launched as is. Setting the following flag to true, causes the resource
            // to be subscribed offline and then launched. You *must* also supply a local file or URL to point to if you do set these attributes to true.
            SupportsFallbackFromOffline = false;
            supportsOfflineUseOverride = false;

            Recommended = RecommendedMode.None;

            localRegistryKey = regKey;
            // A null launchCommand leaves LaunchCommandLine at whatever the base class set.
            if (launchCommand != null)
                LaunchCommandLine = launchCommand;
        }

        public override void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement e = Utils.AppendChild(parent, "LocalResource");
            DbDumpSelf(e, options);
        }

        public override void DbDumpSelf(XmlElement e, string options)
        {
            Utils.AppendChild(e, "OrigImageFile").InnerText = _origImageFile;
            Utils.AppendChild(e, "TempImageFile").InnerText = _tempImageFile;
            base.DbDumpSelf(e, options);
        }

        public override void Unsubscribe(bool allowCredUi)
        {
            // This always throws, so callers must not offer unsubscribe for local resources.
            throw new CommsError(null, "Cannot unsubscribe local resource offline");
        }

        public override string RID
        {
            get { return _rid; }
        }

        public override IProvider Provider
        {
            get { return _provider; }
        }

        public override bool HaveSuitableClient
        {
            get { return true; }
        }

        /// <summary>
        /// Comma-seperated list of client types supported. Local resources don't have these but the 
        /// extension parser treats resource types loosely. Locals should never go anywhere near that.
        /// </summary>
        public override string ExtensionClientTypes
        {
            get { return null; }
        }
        /// <summary>
        /// Comma-seperated list of file extensions this resource supports.
        /// </summary>
        public override IEnumerable<string> FileExtensions
        {
            get { return null; }
        }

        string _tempImageFile;
        string _origImageFile;

        public string RawImageFile
        {
            get { return _origImageFile; }
        }

        /// <summary>
        /// The original image is copied to a temp file only once, lazily. All four size properties
        /// share that one file, and their setters ignore assignments.
        /// </summary>
        void CopyImageToTempOnFirstUse()
        {
            if (_tempImageFile == null)
                _tempImageFile = ResourceUtils.CopyToTempImageFile(_origImageFile);
        }

        public override string ImageFile16
        {
            get { CopyImageToTempOnFirstUse(); return _tempImageFile; }
            protected set { }
        }

        public override string ImageFile32
        {
            get { CopyImageToTempOnFirstUse(); return _tempImageFile; }
            protected set { }
        }

        public override string ImageFile48
        {
            get { CopyImageToTempOnFirstUse(); return _tempImageFile; }
            protected set { }
        }

        public override string ImageFile256
        {
            get { CopyImageToTempOnFirstUse(); return _tempImageFile; }
            protected set { }
        }

        public override void MergeFromNewerVersion(IResource newVersion)
        {
            base.MergeFromNewerVersion(newVersion);
            LocalResource loc = newVersion as LocalResource;
            if (loc != null)
            {
                // The new temp file is adopted if none has been made yet or the source image
                // changed. Otherwise the existing copy is kept. A null taken from the newer
                // version triggers a fresh copy on next use.
                if (_tempImageFile == null || _origImageFile != loc._origImageFile)
                {
                    _tempImageFile = loc._tempImageFile; // take the new temp image file
                    // when he has one, or none if
                    // servercache updating has been flushed.
                }
                _origImageFile = loc._origImageFile;
            }

        }

        public override InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI)
        {
            // Local resources need no installation, so this always reports NotNeeded.
            return InstallerJob.Status.NotNeeded;
        }

        public override string GetThumbprint()
        {
            return null;
        }
    }
}
