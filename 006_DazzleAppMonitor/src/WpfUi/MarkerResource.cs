/*
 * A list entry that carries only a display text, presented as a resource so that it can sit among
 * real resources and sort by name. Its resource properties return null, false or None, and its
 * setters ignore values. Install and MergeFromNewerVersion throw NotImplementedException, so a
 * marker cannot be installed or merged.
 */
using System;
using System.Collections.Generic;
using Dazzle.Model;
using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
    public class MarkerResource : ResourceProvider.ResourceBase, IComparable<MarkerResource>, IMarker
    {
        /// <summary>
        /// Set to the instance itself in the constructor.
        /// </summary>
        public IMarker Marker { get; set; }

        public MarkerResource(string text)
        {
            FriendlyName = text;
            Marker = this;
        }

        /// <summary>
        /// An ID that uniquely identifies the resource.
        /// </summary>
        public override string RID
        {
            // The same constant for every instance, so markers cannot be told apart by RID.
            get { return "__SHOWMESSAGE"; }
        }

        public override string GetThumbprint()
        {
            return null;
        }

        /// <summary>
        /// Supported file extensions that use this resource. Can be null.
        /// </summary>
        public override IEnumerable<string> FileExtensions
        {
            get { return null; }
        }

        /// <summary>
        /// The provider that created/owns this <see cref="IResource"/>.
        /// </summary>
        public override IProvider Provider
        {
            get { return null; }
        }

        /// <summary>
        /// Indicates whether a suitable client is present to be able to launch this resource.
        /// </summary>
        public override bool HaveSuitableClient
        {
            get { return false; }
        }

        public override string ExtensionClientTypes
        {
            get { return null; }
        }

        public override bool SupportsOfflineUse
        {
            get { return false; }
            set { }
        }

        public override SubscriptionState State
        {
            get { return SubscriptionState.None; }
            set { }
        }

        public override string ImageFile16
        {
            get { return null; }
            protected set { }
        }

        public override string ImageFile32
        {
            get { return null; }
            protected set { }
        }

        public override string ImageFile48
        {
            get { return null; }
            protected set { }
        }

        public override string ImageFile256
        {
            get { return null; }
            protected set { }
        }

        public override void MergeFromNewerVersion(IResource newVersion)
        {
            throw new NotImplementedException();
        }

        public override InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Anything that is not a MarkerResource becomes null and compares as equal (0).
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as MarkerResource);
        }

        /// <summary>
        /// Orders by FriendlyName using string.CompareTo, which uses the current culture; a null
        /// other counts as equal.
        /// </summary>
        public int CompareTo(MarkerResource other)
        {
            if (other == null) return 0;

            return FriendlyName.CompareTo(other.FriendlyName);
        }
    }
}
