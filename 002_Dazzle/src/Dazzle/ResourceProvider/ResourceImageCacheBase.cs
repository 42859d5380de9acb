using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Xml;
using Dazzle.Logger;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// Resources with image caching are resources which share an interface (icons) and implementation
    /// for dealing with network resources with structured representations that can be used for fetching
    /// data as well as an iconic representation and supporting meta-information like name, description.
    /// The common base supports application icons, shortcuts, and enterprise stores.
    /// </summary>
    public abstract class ResourceImageCacheBase : ResourceBase
    {
        /// <summary>
        /// Shared 1x1 sentinel returned by ScaleBitmap when there is nothing to scale or scaling
        /// fails. Callers can compare against it by reference, so it must never be disposed.
        /// </summary>
        private static readonly System.Drawing.Bitmap noBitmap = new Bitmap(1, 1);
        private string _icon256file;
        private string _icon48file;
        private string _icon32file;
        private string _icon16file;
        private string _localIconFile;
        private Details _detailsGot;
        /// <summary>
        /// Starts as all icon bits, because only icons can be looked up in the file cache. A bit is
        /// cleared once that size has been looked up, so the cache is hit at most once per size
        /// until a forced check sets the bit again.
        /// </summary>
        private Details _uncheckedFromCache = Details.AllIcons; // files that might be in cache
        /// <summary>
        /// Starts as every detail, because anything could still come from the network. A bit is
        /// cleared once the provider has been asked for it, so a second request for the same detail
        /// never goes back to the network.
        /// </summary>
        private Details _uncheckedFromNetwork = Details._AllPossibleValues;

        protected abstract string iconKey(Details type); // key for resource icons for saving to the file cache
        protected abstract void Provider_GetDetails(Details getFromNetwork, bool allowCredUI);

        protected ResourceImageCacheBase() : base() { }
        protected ResourceImageCacheBase(XmlElement e) : base(e) { }

        /// <summary>
        /// Wraps this object's dump in its own child element, so a parent can nest several
        /// resources side by side.
        /// </summary>
        public override void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement kid = Utils.AppendChild(parent, "ResourceBase2");
            DbDumpSelf(kid, options);
        }

        /// <summary>
        /// A failure while dumping is written into the XML as an Exception element and not
        /// rethrown, so one bad resource does not abort a diagnostic dump.
        /// </summary>
        public override void DbDumpSelf(XmlElement e, string options)
        {
            try
            {
                base.DbDumpSelf(e, options);
                XmlElement images = Utils.AppendChild(e, "Images");
                if (_icon16file != null) Utils.AppendChild(images, "Img16").InnerText = _icon16file;
                if (_icon32file != null) Utils.AppendChild(images, "Img32").InnerText = _icon32file;
                if (_icon48file != null) Utils.AppendChild(images, "Img48").InnerText = _icon48file;
            }
            catch (Exception ex) { Utils.AppendChild(e, "Exception").InnerText = ex.Message; }
        }

        /// <summary>
        /// Looks up only the icons that are requested, not yet checked in the cache and not yet
        /// held. It returns the requested details that are still missing. For example, a request
        /// for Icon16|Icon32 with Icon32 already held checks only Icon16 and returns Icon16 if the
        /// cache had no file.
        /// </summary>
        private Details GetDetailsFromCache(Details requestedDetails)
        {
            // Bits outside AllIcons never survive this mask, because _uncheckedFromCache only ever
            // holds icon bits unless a forced check adds others.
            Details worthwhileToGet = requestedDetails & _uncheckedFromCache & ~_detailsGot;
            if (worthwhileToGet == 0)
                return requestedDetails & ~_detailsGot; // we probably already have the other detail(s)
            if (IsSet(worthwhileToGet, Details.Icon16))
                ImageFile16 = ImageFileCache.Get(iconKey(Details.Icon16));
            if (IsSet(worthwhileToGet, Details.Icon32))
                ImageFile32 = ImageFileCache.Get(iconKey(Details.Icon32));
            if (IsSet(worthwhileToGet, Details.Icon48))
                ImageFile48 = ImageFileCache.Get(iconKey(Details.Icon48));
            // The bits are cleared even when the lookup found nothing, so a miss is not retried on
            // every property read.
            _uncheckedFromCache &= ~worthwhileToGet;
            // The ImageFileNN setters above mark _detailsGot on a hit, so masking again drops
            // whatever the cache just supplied.
            requestedDetails &= ~_detailsGot; // update now that the cache was checked
            return requestedDetails;
        }

        /// <summary>
        /// Details we already got (from network or from cache)
        /// </summary>
        protected Details DetailsGot { get { return _detailsGot; } }

        /// <summary>Details we already got or don't have to get anymore</summary>
        protected Details DetailsAttempted { get { return _detailsGot | ~_uncheckedFromNetwork | ~_uncheckedFromCache; } }
        protected void NoteDetailsGot(Details d) { _detailsGot |= d; }

        protected void NoteCheckedFromNetwork(Details details) { _uncheckedFromNetwork = _uncheckedFromNetwork & ~details; }

        /// <summary>
        /// Makes the given details fetchable from the network again. It also blocks a cache lookup
        /// for them and drops the held file paths, so the next GetDetails goes straight to the
        /// provider and does not reuse a stale file.
        /// </summary>
        protected void ResetDetailsToGetFromNetwork(Details d)
        {
            _uncheckedFromNetwork |= d;
            _uncheckedFromCache &= ~d;
            _detailsGot &= ~d;
            if (IsSet(d, Details.Icon16))
                _icon16file = null;
            if (IsSet(d, Details.Icon32))
                _icon32file = null;
            if (IsSet(d, Details.Icon48))
                _icon48file = null;
            if (IsSet(d, Details.Icon256))
                _icon256file = null;
        }

        /// <summary>
        /// Re-enables the cache lookup for the requested details before fetching. This is used when
        /// an earlier lookup may have missed a file that has since been written.
        /// </summary>
        protected void GetDetails_ForceCacheCheck(Details requestedDetails, bool allowCredUI)
        {
            _uncheckedFromCache |= requestedDetails;
            GetDetails(requestedDetails, allowCredUI);
        }

        /// <summary>
        /// Order matters. Details already held are skipped, then the cache is tried, then the
        /// network, and any sizes still missing are made by scaling. 48 is scaled from 32, 256 from
        /// 48, and 16 from 32, so 32 has to be resolved first.
        /// </summary>
        protected void GetDetails(Details requestedDetails, bool allowCredUI)
        {
            requestedDetails &= ~_detailsGot;
            if (requestedDetails == 0) return;

            // next try to get from the cache, and if we still have some stuff left, get that from the network
            requestedDetails = GetDetailsFromCache(requestedDetails);
            if (requestedDetails == 0) return;
            requestedDetails = GetDetailsFromNetwork(requestedDetails, allowCredUI);

            // now scale, to fill in details that weren't cached or got from the network
            if ((requestedDetails & Details.AllIcons) != 0)
            {
                using (Tracer.Icon.Block("Scale icons as necessary for {0} {1}", RID, requestedDetails))
                {
                    AssertBitsets(IsSet(_detailsGot, Details.Icon32) == (_icon32file != null));
                    if ((requestedDetails & Details.Icon32) != 0)
                    {
                        using (Tracer.Icon.Block("Get Legacy icon and convert to Icon32"))
                        {
                            // If Icon32 is still missing, the provider is asked for the legacy
                            // icon, which may fill in the 32 size.
                            GetDetailsFromNetwork(Details.LegacyIcon, allowCredUI);
                            AssertBitsets(IsSet(_detailsGot, Details.Icon32) == (_icon32file != null));

                            // Even after trying to get the 16x and 32x, the 32x couldn't be resolved
                            if (_icon32file == null)
                            {
                                Tracer.Icon.Error("Couldn't get a fallback size 32 image for resource \"{0}\"", RID);
                            }
                        }
                    }

                    AssertBitsets(IsSet(_detailsGot, Details.Icon48) == (_icon48file != null));
                    if ((requestedDetails & Details.Icon48) == Details.Icon48)
                    {
                        using (Tracer.Icon.Block("Get icon32 and scale to Icon48"))
                        {
                            AssertBitsets(IsSet(_detailsGot, Details.Icon32) == (_icon32file != null));
                            // Checking Icon32 through GetDetails recursively can go to the network
                            // or scale in turn. allowCredUI is false here so the fallback never
                            // prompts.
                            if (!IsSet(_detailsGot, Details.Icon32))
                                GetDetails_ForceCacheCheck(Details.Icon32, false);
                            if (_icon32file != null)
                            {
                                // Opening a Bitmap from a path holds the file open until disposal,
                                // so the using blocks release the cached file before Put stores
                                // the scaled copy.
                                using (System.Drawing.Bitmap bitmap = new Bitmap(_icon32file))
                                using (System.Drawing.Bitmap scaled = ScaleBitmap(bitmap, 48))
                                {
                                    ImageFile48 = ImageFileCache.Put(iconKey(Details.Icon48), scaled);
                                }
                            }
                            else
                            {
                                // Without a 32x to scale, we couldn't resolve the 48x
                                Tracer.Icon.Error("Couldn't get a scaled size 48 image for resource \"{0}\"", RID);
                            }
                        }
                    }

                    if ((requestedDetails & Details.Icon256) == Details.Icon256)
                    {
                        using (Tracer.Icon.Block("Get icon48 and scale to Icon"))
                        {
                            AssertBitsets(IsSet(_detailsGot, Details.Icon48) == (_icon48file != null));
                            if (!IsSet(_detailsGot, Details.Icon48))
                                GetDetails_ForceCacheCheck(Details.Icon48, false);
                            if (_icon48file != null)
                            {
                                using (System.Drawing.Bitmap bitmap = new Bitmap(_icon48file))
                                using (System.Drawing.Bitmap scaled = ScaleBitmap(bitmap, 256))
                                {
                                    ImageFile256 = ImageFileCache.Put(iconKey(Details.Icon256), scaled);
                                }
                            }
                            else
                            {
                                // Without a 48x to scale, we couldn't resolve the 256
                                Tracer.Icon.Error("Couldn't get a scaled size 256 image for resource \"{0}\"", RID);
                            }
                        }
                    }

                    AssertBitsets(IsSet(_detailsGot, Details.Icon16) == (_icon16file != null));
                    if ((requestedDetails & Details.Icon16) == Details.Icon16)
                    {
                        using (Tracer.Icon.Block("Get icon32 and scale to Icon16"))
                        {
                            // This path asks for Icon32 before scaling from _icon32file, so the 16
                            // size can be made even when the 32 file was not yet held.
                            if (!IsSet(_detailsGot, Details.Icon32))
                                GetDetails_ForceCacheCheck(Details.Icon32, false);
                            if (_icon32file != null)
                            {
                                using (System.Drawing.Bitmap bitmap = new Bitmap(_icon32file))
                                using (System.Drawing.Bitmap scaled = ScaleBitmap(bitmap, 16))
                                {
                                    ImageFile16 = ImageFileCache.Put(iconKey(Details.Icon16), scaled);
                                }
                            }
                            else
                            {
                                // Without a 32x icon to scale down, we couldn't get the 16x, so we just failed to get the icons.
                                Tracer.Icon.Error("Couldn't get a scaled size 16 image for resource \"{0}\"", RID);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sizes other than the four icon sizes are silently ignored. Each setter raises a change
        /// notification only when the stored path actually differs.
        /// </summary>
        protected void CacheImage(Details id, Image icon)
        {
            if (id == Details.Icon16) { ImageFile16 = ImageFileCache.Put(iconKey(id), icon); return; }
            if (id == Details.Icon32) { ImageFile32 = ImageFileCache.Put(iconKey(id), icon); return; }
            if (id == Details.Icon48) { ImageFile48 = ImageFileCache.Put(iconKey(id), icon); return; }
            if (id == Details.Icon256) { ImageFile256 = ImageFileCache.Put(iconKey(id), icon); return; }
        }

        protected void CacheImage(Details id, Byte[] pngIconData)
        {
            if (id == Details.Icon16) { ImageFile16 = ImageFileCache.Put(iconKey(id), pngIconData); return; }
            if (id == Details.Icon32) { ImageFile32 = ImageFileCache.Put(iconKey(id), pngIconData); return; }
            if (id == Details.Icon48) { ImageFile48 = ImageFileCache.Put(iconKey(id), pngIconData); return; }
            if (id == Details.Icon256) { ImageFile256 = ImageFileCache.Put(iconKey(id), pngIconData); return; }
        }

        /// <summary>
        /// The provider is called only for details it has not been asked about before. The bits are
        /// cleared after the call even if the provider supplied nothing, so a failed fetch is not
        /// repeated until ResetDetailsToGetFromNetwork.
        /// </summary>
        private Details GetDetailsFromNetwork(Details requestedDetails, bool allowCredUI)
        {
            Details worthwhileToGet = requestedDetails & _uncheckedFromNetwork;
            if (worthwhileToGet != 0) // if not, then we probably already have the other detail(s)
            {
                using (Tracer.Misc.Block(TraceKind.DynamicDefault, "GetDetails from Network for {0} {1}", RID, requestedDetails))
                    Provider_GetDetails(worthwhileToGet, allowCredUI);
                ProblemReporter.CallComplete();
                _uncheckedFromNetwork &= ~worthwhileToGet;
            }
            requestedDetails &= ~_detailsGot; // update now that the Provider_GetDetails was called
            return requestedDetails;
        }

        /// <summary>
        /// Creates a new bitmap of the given size from a bitmap.  We can't just use the Image.GetThumbnailImage method,
        /// because it doesn't do good antialiasing, so the results are blockier and feel much more like
        /// scaling down from a 32x32 to a 16x16.  Graphics.DrawImage does a nice smooth job.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="newsize"></param>
        /// <returns></returns>
        private static Bitmap ScaleBitmap(Bitmap src, int newsize)
        {
            // A null or sentinel source gives back the shared sentinel and not a new bitmap.
            // Callers that dispose the result still dispose the sentinel, so it can end up
            // disposed.
            if (src == null || src == noBitmap)
                return noBitmap; // no problem, it's just not here to scale down.  E.g. AppBuilder didn't set a bitmap but did set an image down.
            try
            {
                // Output is always square and 32bpp ARGB whatever the source aspect ratio or
                // format. A 32x48 source is stretched to, for example, 16x16.
                Bitmap bm = new Bitmap(newsize, newsize, PixelFormat.Format32bppArgb);
                using (Graphics gr = Graphics.FromImage(bm))
                {
                    gr.CompositingQuality = CompositingQuality.HighQuality;
                    gr.SmoothingMode = SmoothingMode.HighQuality;
                    gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gr.DrawImage(src, 0, 0, newsize, newsize);
                }
                return bm;
            }
            catch (Exception ex) { Tracer.Icon.Error(ex, "ScaleBitmap"); return noBitmap; }
        }

        /// <summary>
        /// Test for whether an enum/flag in a flagset is set. Fairly cheap but not as cheap as a straight && test.
        /// </summary>
        /// <param name="details"></param>
        /// <param name="bit"></param>
        /// <returns></returns>
        protected static bool IsSet(Details details, Details bit) { return (details & bit) == bit; }

        /// <summary>
        /// Just for testing.
        /// </summary>
        /// <param name="p"></param>
        private static void AssertBitsets(bool p) { }

        private static void AssertImageState(bool gotimage, string imagefile)
        {
        }

        public override string ImageFile16
        {
            get
            {
                AssertImageState(IsSet(_detailsGot, Details.Icon16), _icon16file);
                // GetDetailsFromCache returning the bit unchanged means it is neither held nor in
                // the cache, so a low-priority fetch is queued. The keyed queue reorders on a
                // repeat key and does not add a duplicate.
                if (GetDetailsFromCache(Details.Icon16) == Details.Icon16)
                    // if this object actually exists, and we didn't get the image from the cache, start a thread to go
                    // get it, since it's likely we'll need it at some point.  It's only called for the 16x icon
                    // as we use that for the overlay button is what we don't have local data
                    BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder("Icon16-" + RID, () => Async_GetDetails_ForceCacheCheck(Details.Icon16, false));
                // While no better icon exists, the getter falls back to a temp copy of the
                // registered local file. This assigns the field directly, bypassing the setter, so
                // _detailsGot stays clear and a later real icon still replaces it.
                if (_icon16file == null)
                    _icon16file = ResourceUtils.CopyToTempImageFile(_localIconFile);
                return _icon16file;
            }
            protected set
            {
                string old = _icon16file;
                _icon16file = value;
                // A null value or the same path leaves _detailsGot unchanged and raises no
                // notification.
                if (value != null && !value.Equals(old))
                {
                    _detailsGot |= Details.Icon16;
                    NotifyPropertyChanged("ImageFile16");
                }
            }
        }

        public void GetDetailsFromNetworkIfNecessary(Details d, bool allowCredUI) { GetDetails_ForceCacheCheck(d, allowCredUI); }

        public override string ImageFile32
        {
            get
            {
                AssertImageState(IsSet(_detailsGot, Details.Icon32), _icon32file);
                if (GetDetailsFromCache(Details.Icon32) == Details.Icon32)
                    // if this object actually exists, and we didn't get the image from the cache, start a thread to go
                    // get it, since it's likely we'll need it at some point.  It's only called for the 32x icon
                    // as we use that for the [(StoreApp) icon] as that's need to draw the main page.
                    BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder("Icon32-" + RID, () => Async_GetDetails_ForceCacheCheck(Details.Icon32, false));
                if (_icon32file == null)
                    _icon32file = ResourceUtils.CopyToTempImageFile(_localIconFile);
                return _icon32file;
            }
            protected set
            {
                string old = _icon32file;
                _icon32file = value;
                if (value != null && !value.Equals(old))
                {
                    _detailsGot |= Details.Icon32;
                    NotifyPropertyChanged("ImageFile32");
                }
            }
        }

        public override string ImageFile48
        {
            get
            {
                AssertImageState(IsSet(_detailsGot, Details.Icon48), _icon48file);
                if (GetDetailsFromCache(Details.Icon48) == Details.Icon48)
                    // if this object actually exists, and we didn't get the image from the cache, start a thread to go
                    // get it, since it's likely we'll need it at some point
                    BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder("Icon48-" + RID, () => Async_GetDetails_ForceCacheCheck(Details.Icon48, false));
                if (_icon48file == null)
                    _icon48file = ResourceUtils.CopyToTempImageFile(_localIconFile);
                return _icon48file;
            }
            protected set
            {
                string old = _icon48file;
                _icon48file = value;
                if (value != null && !value.Equals(old))
                {
                    _detailsGot |= Details.Icon48;
                    NotifyPropertyChanged("ImageFile48");
                }
            }
        }

        public override string ImageFile256
        {
            get
            {
                AssertImageState(IsSet(_detailsGot, Details.Icon256), _icon256file);
                if (GetDetailsFromCache(Details.Icon256) == Details.Icon256)
                    // if this object actually exists, and we didn't get the image from the cache, start a thread to go
                    // get it, since it's likely we'll need it at some point
                    BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder("Icon256-" + RID, () => Async_GetDetails_ForceCacheCheck(Details.Icon256, false));
                if (_icon256file == null)
                    _icon256file = ResourceUtils.CopyToTempImageFile(_localIconFile);
                return _icon256file;
            }
            protected set
            {
                string old = _icon256file;
                _icon256file = value;
                if (value != null && !value.Equals(old))
                {
                    _detailsGot |= Details.Icon256;
                    NotifyPropertyChanged("ImageFile256");
                }
            }
        }

        /// <summary>
        /// Icons from the newer version override ours only where it actually has a file. Got-bits
        /// are combined by union, while the local icon file is taken over unconditionally, even
        /// when it is null.
        /// </summary>
        public override void MergeFromNewerVersion(Model.IResource newVersion)
        {
            base.MergeFromNewerVersion(newVersion);
            ResourceImageCacheBase newer = newVersion as ResourceImageCacheBase;
            if (newer != null)
            {
                if (newer._icon16file != null)
                    ImageFile16 = newer._icon16file;
                if (newer._icon32file != null)
                    ImageFile32 = newer._icon32file;
                if (newer._icon48file != null)
                    ImageFile48 = newer._icon48file;
                if (newer._icon256file != null)
                    ImageFile256 = newer._icon256file;
                _detailsGot = _detailsGot | newer._detailsGot;
                _localIconFile = newer._localIconFile;
            }
        }

        /// <summary>
        /// Queues only the 48 size. Via GetDetails, the 48 fallback also resolves 32 when it is
        /// missing.
        /// </summary>
        public void LazyGetIcons()
        {
            AssertBitsets(IsSet(_detailsGot, Details.Icon32) == (_icon32file != null));
            AssertBitsets(IsSet(_detailsGot, Details.Icon48) == (_icon48file != null));
            if (!IsSet(_detailsGot, Details.Icon48))
                BackgroundJobList.Instance.AddToLowPriorityQueueOrReorder("Icon48-" + RID, () => Async_GetDetails_ForceCacheCheck(Details.Icon48, false));
        }

        #region Async task runner
        /// <summary>
        /// We often want to prefetch icons so that when the UI makes a request, we're much more
        /// likely to already have them.  We use a special thread pool of n threads (where n is
        /// from config AsyncGetIcons) to kick off those icon requests in the background.
        /// Thus we won't stupidly eagerly download every single icon (with n = 2, for instance,
        /// we would for the Admin Console), yet basically start an asynchronous process as
        /// soon as we pull something out of cache (which is typically the case.)
        /// </summary>
        private static int s_availableThreads = Config.MaxSimultaneousImageFetches;
        private static readonly object s_asyncLock = new object();

        /// <summary>
        /// Blocks the calling thread until a fetch slot is free, so at most
        /// Config.MaxSimultaneousImageFetches fetches run at once. If that setting is 0 or less,
        /// every caller waits forever.
        /// </summary>
        private void Async_GetDetails_ForceCacheCheck(Details details, bool allowCreds)
        {
            lock (s_asyncLock)
            {
                while (s_availableThreads == 0)
                    System.Threading.Monitor.Wait(s_asyncLock);
                s_availableThreads--;
            }
            Utils.FireAndForget(() => {
                try { GetDetails_ForceCacheCheck(details, allowCreds); }
                finally {
                    lock (s_asyncLock) {
                        s_availableThreads++;
                        // Waiters are woken only on a 0-to-1 transition, because that is the only
                        // moment a blocked waiter can proceed. PulseAll wakes them all and the
                        // while loop lets only one claim the slot.
                        if (s_availableThreads == 1)
                            System.Threading.Monitor.PulseAll(s_asyncLock);
                    }
                }
            }, null);
        }
        #endregion

        /// <summary>
        /// Called with the name of the local bitmap file containing the icon file information.
        /// This is used only if we don't get better icons from the cache or network.
        /// </summary>
        /// <param name="imageFile"></param>
        public void RegisterLocalImageFile(string imageFile) { _localIconFile = imageFile; }
    }
}
