/*
 * Keeps a local, versioned copy of a web UI so it can be shown from disk, and keeps it current
 * with conditional HTTP requests. LoadWebSite is the entry point. It calls LocateReadDirectory to
 * pick the newest numbered folder under baseDirectory that holds an _index.txt, then fetches the
 * main page and rewrites it into _start.html. It reads the appcache-style manifest that page names
 * and downloads each listed file through GetFileWithRetries and GetFile, sending If-Modified-Since
 * and If-None-Match taken from the index. An update is built in a fresh numbered writeDirectory
 * and only becomes readDirectory after the index has been written there; unchanged files are
 * copied over from the old folder. getItem and setItem keep key/value files in a shared store
 * folder outside the numbered folders.
 */
namespace Dazzle.AppMonitor.WpfUi.Web
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using Dazzle.BaseClassLibrary.IO;
    using Dazzle.Logger;
    using Dazzle.Model;
    using Dazzle.Model.Authentication;
    using Obrotro.DeliveryServices.Clients.AuthManager;
    using System.Threading;
    using System.IO;
    
    public class OfflineWebCache
    {
        public enum CacheMode
        {
            /// <summary>
            /// Returns the local _start.html without contacting the server, but only when both
            /// _start.html and _index.txt are already present.
            /// </summary>
            Cached,
            /// <summary>
            /// Checks the main page and the manifest; when neither has changed, the existing copy
            /// is returned without checking the individual files.
            /// </summary>
            CheckManifest,
            /// <summary>
            /// Always walks the whole manifest with conditional requests, even when the main page
            /// and the manifest are unchanged.
            /// </summary>
            CheckAll
        }

        #region Private Methods

        /// <summary>
        /// Entries from the last index read or written, keyed by path relative to the site folder,
        /// such as "scripts\app.js". ProcessManifest uses them to find the previous ETag and Date
        /// for each file.
        /// </summary>
        private IDictionary<string, OfflineFileInfo> fileInfoList;
        /// <summary>
        /// Entry for the manifest itself. It is always the first line of _index.txt, which is how
        /// ReadIndexFile finds it again.
        /// </summary>
        private OfflineFileInfo manifestInfo;
        private readonly Uri weburi;
        /// <summary>
        /// Absolute manifest address that ProcessManifest resolves relative entries against. It
        /// must be set before every ProcessManifest call.
        /// </summary>
        private Uri manifestUri;
        /// <summary>
        /// Folder that GetFile and WriteIndexFile write into. It must be set before any download,
        /// and GetFile refuses any target path that does not start with it.
        /// </summary>
        private string writeDirectory;
        /// <summary>
        /// Folder currently served. It is set only by LocateReadDirectory and, after a successful
        /// update, by LoadWebSite.
        /// </summary>
        private string readDirectory;
        private readonly string baseDirectory;
        /// <summary>
        /// GetFileWithRetries rethrows once its retry counter exceeds this value, which allows 6
        /// attempts in total.
        /// </summary>
        private const int MAX_RETRIES = 4;

        /// <summary>
        /// Names of manifest subsections whose entries are skipped. It stays null until the first
        /// AddIgnoreSection call.
        /// </summary>
        private IList<string> ignoreSections;

        private IProvider Provider;

        /// <summary>
        /// The index is first written under this temporary name and then renamed, so an _index.txt
        /// never exists half-written.
        /// </summary>
        private const string TmpIndexFile = "_partindex.txt";
        private const string IndexFile = "_index.txt";
        private const string StartPage = "_start.html";
        private const char TAB = '\t';

        /// <summary>
        /// Has to be called before LoadWebSite for the named subsection to be skipped while the
        /// manifest is parsed. Adding the same name twice is harmless, because only Contains is
        /// checked.
        /// </summary>
        public void AddIgnoreSection(string name)
        {
            if (ignoreSections == null)
            {
                ignoreSections = new List<string>();
            }
            ignoreSections.Add(name);
        }

        private bool ignoreSection(string name)
        {
            return ignoreSections != null && ignoreSections.Contains(name);
        }

        // Uri of web UI. Used to determine def login page before user logs in
        public Uri Uri
        {
            get
            {
                return weburi;
            }
        }
        #endregion

        #region Public Methods

        public OfflineWebCache(string siteid, Uri weburi, IProvider provider)
        {
            this.weburi = weburi;
            Provider = provider;
            // Each site gets its own folder under Config.WebStoreDirectory. Numbered version
            // folders and the store folder are created inside it later.
            baseDirectory = Path.Combine(Config.WebStoreDirectory, siteid);
        }
        
        public string CurrentSiteDirectory
        {
            get
            {
                // Null until LocateReadDirectory has run. Before an index exists it points at a
                // numbered folder that may not have been created yet.
                return readDirectory;
            }
        }

        /// <summary>
        /// localStorage Getter
        /// </summary>
        /// <param name="key">key which needs to be searched</param>
        /// <returns>returns null if no file or valid value is found in store folder</returns>
        public string getItem(string key)
        {
            // hashing is mandatory
            key = Utils.BigHash(key);

            // Missing files and read errors both leave value null, so callers cannot tell an
            // absent key from an unreadable one.
            string value = null;
            // The store folder sits directly under baseDirectory, not inside a numbered version
            // folder, so stored values survive a switch to a new site version.
            var filePath = Path.Combine(baseDirectory, @"store\" + key);
            if (!File.Exists(filePath))
            {
                return value;
            }

            try
            {
                value = File.ReadAllText(filePath);
            }
            catch (Exception)
            {
                /* Ignore exception */
                return value;
            }
            return value;
        }

        /// <summary>
        /// localStorage Setter
        /// </summary>
        /// <param name="key">key which needs to be searched</param>
        public void setItem(string key, string value)
        {
            // hashing is mandatory
            key = Utils.BigHash(key);

            var storeFolder = Path.Combine(baseDirectory, "store");
            // CreateDirectory does nothing when the folder already exists, so this is fine to call
            // on every write. WriteAllText replaces any earlier value for the same key.
            Directory.CreateDirectory(storeFolder);
            var filePath = Path.Combine(storeFolder, key);
            File.WriteAllText(filePath, value);
        }

        /// <summary>
        /// Removing _index.txt makes the next LoadWebSite take the first-load path and download
        /// everything again into a fresh folder.
        /// </summary>
        public void DeleteIndexAndStart()
        {
            // Sets readDirectory and also deletes stale numbered folders as a side effect.
            LocateReadDirectory();

            string startFile = Path.Combine(readDirectory, StartPage);
            var indexFile = Path.Combine(readDirectory, IndexFile);

            try
            {
                // Each deletion is tried separately, so a failure on the start page does not keep
                // the index from being removed.
                File.Delete(startFile);
            }
            catch (Exception e)
            {
                Tracer.Web.Error(e, "Error - ignore");
            }

            try
            {
                File.Delete(indexFile);
            }
            catch (Exception e)
            {
                Tracer.Web.Error(e, "Error - ignore");
            }

            // Also delete all the data from the Store folder
            TryDeleteDirectory(Path.Combine(baseDirectory, @"store\"));
        }

        /// <summary>
        /// Returns a file URI to the page to display, or null when loading failed. When
        /// dontChangeCurrent is true, the folder being replaced is not deleted right away; the next
        /// LocateReadDirectory removes it because it is no longer the newest indexed folder.
        /// </summary>
        public Uri LoadWebSite(CacheMode cacheMode, bool dontChangeCurrent)
        {
            using (Tracer.Web.Block("Loadwebsite function : Cachemode : {0}, Store : {1}", cacheMode, weburi?.AbsoluteUri))
            {
                try
                {
                    // The returned number is the index of readDirectory's folder; the update path
                    // counts upward from it to find a free folder.
                    int currentDirectoryIndex = LocateReadDirectory();
                    string startFile = Path.Combine(readDirectory, StartPage);
                    string indexFile = Path.Combine(readDirectory, IndexFile);

                    Tracer.Web.Trace("pagefile : {0}, indexfile : {1}", startFile, indexFile);

                    // No updates to be performed ; just return the web page from offline cache
                    if (Config.UTInProgress || (cacheMode == CacheMode.Cached && File.Exists(startFile) && File.Exists(indexFile)))
                    {
                        // Turning the local path into a Uri gives a file: URI; AbsoluteUri escapes
                        // it into the form a browser control expects.
                        return new Uri(new Uri(startFile).AbsoluteUri);
                    }

                    string file = "";
                    string mainFile = "";

                    // LocateReadDirectory only chooses an existing folder when it holds
                    // _index.txt. Reaching this branch therefore means readDirectory is a new,
                    // empty numbered folder.
                    if (!File.Exists(indexFile))
                    {


                        Tracer.Web.Trace("Index file absent in local cache ; will try loading it");
                        // On first load nothing is being replaced, so downloads go straight into
                        // the folder that will be served.
                        writeDirectory = readDirectory;

                        // Get main page. Post-process it and locate manifest file
                        OfflineFileInfo webpageInfo = GetFileWithRetries(weburi, Path.GetFileName(weburi.AbsolutePath), false, null);
                        // The main page is saved under its own file name, for example
                        // "index.html", inside the site folder.
                        file = Path.Combine(writeDirectory, webpageInfo.Path);
                        mainFile = Path.Combine(Path.GetDirectoryName(file), StartPage);
                        // Writes _start.html next to the downloaded page and returns the manifest
                        // path taken from the page's _manifest (or manifest) attribute.
                        var manifestFile = ProcessMainPageAndLocateManifest(file, mainFile, weburi);

                        // Get manifest file
                        manifestUri = new Uri(weburi, manifestFile);
                        Uri manifestRelative = weburi.MakeRelativeUri(manifestUri);
                        // The local name of the manifest is its path relative to weburi with
                        // backslashes. For example, a page at "/app/index.html" naming
                        // "cache/app.appcache" is saved as "cache\app.appcache".
                        manifestInfo = GetFileWithRetries(manifestUri, manifestRelative.OriginalString.Replace('/', '\\'), false, null);

                        // process manifest
                        fileInfoList = ProcessManifest(manifestFile, null);

                        // Add the info about the web page itself
                        fileInfoList[webpageInfo.Path] = webpageInfo;

                        // Write the index file
                        WriteIndexFile(manifestInfo, fileInfoList);

                        Tracer.Web.Trace("Returning from LoadWebSite uri : {0}", new Uri(new Uri(mainFile).AbsoluteUri));
                        return new Uri(new Uri(mainFile).AbsoluteUri);

                    }
                    else
                    {
                        // Any failure during an update falls back to the page already on disk, and
                        // the partially built folder is removed by the next LocateReadDirectory.
                        try 
                        {
                         Tracer.Web.Trace("Index file already exists");

                        // Directory already exists.
                        // Check if main web page has been updated
                        OfflineFileInfo manifestUpdate;
                        // Collects previous entries the server reported as unchanged; they are
                        // copied from readDirectory instead of being downloaded.
                        var unmodifiedFiles = new List<OfflineFileInfo>();
                        IDictionary<string, OfflineFileInfo> newFileInfoList = new Dictionary<string, OfflineFileInfo>();

                        // After a successful update the in-memory list is reused; the index file
                        // is read only on the first call in a process.
                        if (fileInfoList == null)
                            fileInfoList = ReadIndexFile(indexFile, out manifestInfo);

                        // Picks the first unused number above the current one. For example, if
                        // folder 3 is served and folder 4 could not be deleted earlier, the new
                        // version goes into 5.
                        do
                        {
                            currentDirectoryIndex += 1;
                            writeDirectory = Path.Combine(baseDirectory, currentDirectoryIndex.ToString());
                        } while (Directory.Exists(writeDirectory));
                        Tracer.Web.Trace("writeDirectory has been changed to : {0}", writeDirectory);
                        // Throws KeyNotFoundException when the index has no entry for the main
                        // page, which sends control to the fallback catch below.
                        var mainFileInfo = fileInfoList[Path.GetFileName(weburi.AbsolutePath)];
                        // A null result means the server answered 304 Not Modified, so nothing was
                        // written.
                        var updatedMainFileInfo = GetFileWithRetries(weburi, Path.GetFileName(weburi.AbsolutePath), false, mainFileInfo);

                        if (updatedMainFileInfo == null) /* webpage URL not modified */
                        {
                            // A conditional request for the manifest. If the server sends a new
                            // copy, it lands in writeDirectory under the same relative path.
                            manifestUpdate = GetFileWithRetries(new Uri(weburi, manifestInfo.Path), manifestInfo.Path, false, manifestInfo);
                            unmodifiedFiles.Add(mainFileInfo);

                            // Check cacheMode
                            if (cacheMode == CacheMode.CheckManifest)
                            {
                                // Truly nothing changed -> return from existing _start.html
                                // If file content of manifest is same between remote and local, refreh is unnecessary				
                                if ((manifestUpdate == null) /* not modified */ ||
                                   IdenticalFileContent(Path.Combine(readDirectory, manifestInfo.Path), Path.Combine(writeDirectory, manifestInfo.Path)))
                                {
                                    Tracer.Web.Trace("Deleting writeDirectory: {0}, returning uri : {1}", writeDirectory, new Uri(new Uri(startFile).AbsoluteUri));
                                    // Nothing was kept, so the empty or partial new folder is
                                    // discarded and the old version stays current.
                                    TryDeleteDirectory(writeDirectory);
                                    return new Uri(new Uri(startFile).AbsoluteUri);
                                }
                            }

                            // Recreate the manifest file and main charm.html in the local directory
                            if (manifestUpdate == null)
                            {
                                Tracer.Web.Trace("Manifest unchanged : {0}", manifestUpdate?.Path);
                                // The old manifest entry is reused and marked for copying, so the
                                // new folder still has a manifest and the index keeps its ETag and
                                // Date.
                                manifestUpdate = manifestInfo;
                                unmodifiedFiles.Add(manifestUpdate);
                            }
                            // Re-derived from the manifest's stored relative path, so
                            // ProcessManifest resolves entries correctly even when manifestUri was
                            // never set in this process.
                            manifestUri = new Uri(weburi, manifestUpdate.Path);
                        }
                        else
                        {
                            file = Path.Combine(writeDirectory, updatedMainFileInfo.Path);
                            mainFile = Path.Combine(Path.GetDirectoryName(file), StartPage);
                            // The main page has changed, so the manifest it names may have changed
                            // too; it is located again in the new copy.
                            var manifestFile = ProcessMainPageAndLocateManifest(file, mainFile, weburi);

                            manifestUri = new Uri(weburi, manifestFile);
                            Uri manifestRelative = weburi.MakeRelativeUri(manifestUri);
                            // Get manifest file
                            try
                            {
                                // Requested without a previous version, so the whole manifest is
                                // always downloaded when the main page has changed.
                                manifestInfo = GetFileWithRetries(manifestUri, manifestRelative.OriginalString.Replace('/', '\\'), false, null);
                             }
                              catch (Exception ex)
                             {
                                  Tracer.Misc.Trace("Error fetching appcache file" + ex);
                                    TryDeleteDirectory(writeDirectory);
                                  // Deleting the folder first keeps a broken update from being
                                  // left behind. The exception is caught by the fallback handler,
                                  // which returns the old start page.
                                  throw new FileNotFoundException();
                              }
                            manifestUpdate = manifestInfo;
                        }

                        // Sends conditional requests for every cacheable manifest entry. Entries
                        // answered with 304 are added to unmodifiedFiles, and only newly
                        // downloaded ones are returned.
                        newFileInfoList = ProcessManifest(manifestUpdate.Path, unmodifiedFiles);

                        // An unchanged main page together with an empty result means no file
                        // differs, so no new version is built. This is reached in CheckAll mode,
                        // or in CheckManifest mode when the manifest changed but none of its
                        // listed files did.
                        if ((newFileInfoList.Count == 0) && (updatedMainFileInfo == null))
                        {
                            Tracer.Web.Trace("No new files, deleting writeDirectory: {0} ; returning uri : {1}", writeDirectory, new Uri(new Uri(startFile).AbsoluteUri));
                            TryDeleteDirectory(writeDirectory);
                            return new Uri(new Uri(startFile).AbsoluteUri);
                        }

                        var mainPageUri = Path.GetFileName(weburi.AbsolutePath);
                        if (updatedMainFileInfo != null)
                        {
                            // Keyed by the page's file name, the same key used for the lookup at
                            // the start of the update.
                            newFileInfoList[mainPageUri] = updatedMainFileInfo;
                        }

                        // Step 2 : Copy files that haven't changed
                        Tracer.Web.Trace("Copying unmodified files(Count = {0} to new directory {1}", unmodifiedFiles.Count, writeDirectory);
                        foreach (var fileinfo in unmodifiedFiles)
                        {
                            var targetFile = Path.Combine(writeDirectory, fileinfo.Path);
                            Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
                            // Files are copied rather than linked, so each numbered folder is
                            // complete on its own and the old one can be deleted.
                            File.Copy(Path.Combine(readDirectory, fileinfo.Path), targetFile, true);
                            // Go the extra mile to update date/etags of the above since the actual values might be in the new index.txt.
                            // manifest version may be unchanged but date might have changed.
                            if (fileinfo.Path != manifestUpdate.Path)
                                newFileInfoList[fileinfo.Path] = fileinfo;
                        }

                        // Generate web page
                        file = Path.Combine(writeDirectory, mainPageUri);
                        mainFile = Path.Combine(Path.GetDirectoryName(file), StartPage);
                        // Rebuilds _start.html in the new folder from the main page there, which
                        // is either the fresh download or the copied old page. The manifest name
                        // it returns is not needed here.
                        ProcessMainPageAndLocateManifest(file, mainFile, weburi);

                        // Written only after every file is in place, so the new folder counts as
                        // valid only once it is complete.
                        WriteIndexFile(manifestUpdate, newFileInfoList);

                        fileInfoList = newFileInfoList;

                        if (!dontChangeCurrent)
                        {
                            // Delete old readDirectory						
                            TryDeleteDirectory(readDirectory);
                        }

                        // From here on, readDirectory and fileInfoList both describe the new
                        // version.
                        readDirectory = writeDirectory;
                        startFile = Path.Combine(readDirectory, StartPage);
                        Tracer.Web.Trace("Returning uri : {0} ", new Uri(new Uri(startFile).AbsoluteUri));
                        return new Uri(new Uri(startFile).AbsoluteUri);
                        }
                        catch (Exception e)
                        {
                            Tracer.Web.Trace("Caught exception : {0}, Returning uri : {1} ", e.Message.ToString(), new Uri(new Uri(startFile).AbsoluteUri));
                            // startFile still points at the old version here, so the previous copy
                            // stays in use after any failure during the update.
                            return new Uri(new Uri(startFile).AbsoluteUri);
                        }
                    }
                }
                catch (TimeoutException)
                {
                    // Only exceptions from LocateReadDirectory or the first-load branch reach
                    // these handlers, because the update branch catches everything itself.
                    Tracer.Web.Trace("WebUI Timout occured. deleting Store data, index and start pages");
                    // After a timeout the local copy is not trusted, so the next call starts a
                    // full reload.
                    DeleteIndexAndStart();
                    return null;
                }
                catch (Exception ex)
                {
                    Tracer.Web.Error(ex, "Error loading web UI");
                    return null;
                }
            }
        }
         

        /// <summary>
        /// Read and validates the read directory if exists, returns max of subdirectory index
        /// </summary>
        /// <returns></returns>
        private int LocateReadDirectory()
        {
            // Makes sure baseDirectory exists, so GetDirectories does not throw on a site's first
            // use.
            Directory.CreateDirectory(baseDirectory);
            List<string> subdirectories = new List<string>(Directory.GetDirectories(baseDirectory));

            for (int i = 0; i < subdirectories.Count; i++)
            {
                int index;
                // Folders whose names are not integers are dropped from the list here and are
                // never deleted by this method.
                if (!Int32.TryParse(Path.GetFileName(subdirectories[i]), out index))
                {
                    subdirectories.RemoveAt(i);
                    i--;
                }
            }

            // Sorts in descending numeric order, so the highest-numbered version is examined
            // first.
            subdirectories.Sort(
                delegate (string a, string b)
                {
                    int ia = Int32.Parse(Path.GetFileName(a));
                    return Int32.Parse(Path.GetFileName(b)) - ia;
                }
            );

            readDirectory = null;
            // Picks the newest folder that has _index.txt; newer folders without one are
            // unfinished updates.
            for (int i = 0; i < subdirectories.Count; i++)
            {
                if (File.Exists(Path.Combine(subdirectories[i], IndexFile)))
                {
                    readDirectory = subdirectories[i];
                    break;
                }
            }

            // Every other numbered folder is deleted. Folders that cannot be deleted stay in the
            // list and still count when the next free number is chosen.
            for (int i = 0; i < subdirectories.Count; i++)
            {
                if ((subdirectories[i] != readDirectory) && TryDeleteDirectory(subdirectories[i]))
                {
                    subdirectories.RemoveAt(i);
                    i--;
                }
            }

            int directoryIndex;
            if (readDirectory == null)
            {
                // With no valid version, the next number is chosen without creating the folder.
                // For example, an undeletable folder "7" leads to "8", and an empty base folder
                // leads to "1".
                directoryIndex = (subdirectories.Count == 0) ? 1 : Int32.Parse(Path.GetFileName(subdirectories[0])) + 1;
                readDirectory = Path.Combine(baseDirectory, directoryIndex.ToString());
            }
            else
            {
                directoryIndex = Int32.Parse(Path.GetFileName(readDirectory));
            }
            Tracer.Web.Trace("LocateReaddirectory() : returns directory index : {0}", directoryIndex);
            return directoryIndex;
        }
        
        /// <summary>
        /// Returns false instead of throwing, so cleanup failures never stop loading.
        /// </summary>
        static private bool TryDeleteDirectory(string path)
        {
            Tracer.Web.Trace("Deleting readDirectory: {0} ", path);
            try
            {
                Directory.Delete(path, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the tab-separated index. Lines that ParseFileInfo rejects, such as empty lines or
        /// lines starting with '#', are skipped. The first accepted entry becomes manifestInfo,
        /// which matches the order WriteIndexFile uses.
        /// </summary>
        static private Dictionary<string, OfflineFileInfo> ReadIndexFile(string indexFile, out OfflineFileInfo manifestInfo)
        {
            Tracer.Web.Trace("ReadIndexFile : indexfile : {0}", indexFile);
            string[] lines = File.ReadAllLines(indexFile);
            Dictionary<string, OfflineFileInfo> files = new Dictionary<string, OfflineFileInfo>();
            manifestInfo = null;
            for (int i = 0; i < lines.Length; i++)
            {
                OfflineFileInfo info = ParseFileInfo(lines[i]);
                if (info != null)
                {
                    // Add throws on a repeated path, so each path must appear at most once in the
                    // index.
                    files.Add(info.Path, info);
                    if (manifestInfo == null)
                    {
                        manifestInfo = info;
                    }
                }
            }
            return files;
        }

        private void WriteIndexFile(OfflineFileInfo manifiestInfo, IDictionary<string, OfflineFileInfo> files)
        {
            string tmpIndexFile = Path.Combine(writeDirectory, TmpIndexFile);
            // Removes a temporary file left by an interrupted earlier write; File.Delete does not
            // complain when the file is absent.
            File.Delete(tmpIndexFile);
            using (StreamWriter w = new StreamWriter(tmpIndexFile))
            {
                w.WriteLine(SerializeFileInfo(manifiestInfo));
                foreach (KeyValuePair<string, OfflineFileInfo> p in files)
                {
                    w.WriteLine(SerializeFileInfo(p.Value));
                }
            }
            // File.Move fails if _index.txt already exists. Both callers write into a folder that
            // has no index yet.
            File.Move(tmpIndexFile, Path.Combine(writeDirectory, IndexFile));
        }

        /// <summary>
        /// Parses the manifest line by line and downloads each cacheable entry, passing its
        /// previous index entry so an unchanged file gets a 304. Downloaded entries are returned;
        /// the previous entries of unchanged files are appended to accumulateUnmodified.
        /// </summary>
        private IDictionary<string, OfflineFileInfo> ProcessManifest(string manifestFile, IList<OfflineFileInfo> accumulateUnmodified)
        {
            Tracer.Web.Trace("ProcessManifestFile : {0}", manifestFile);

            Dictionary<string, OfflineFileInfo> files = new Dictionary<string, OfflineFileInfo>();
            string manifestDirectory = Path.GetDirectoryName(manifestFile);

            // Only entries with these extensions are downloaded, and the check ignores case.
            // Anything else in a cache section is skipped and does not appear in the new index.
            Dictionary<string, string> allowedExtensions = new Dictionary<string, string>()
            {
                { ".css", ".css"},
                { ".js", ".js"},
                { ".html" , ".html"},
                { ".htm" , ".htm"},
                { ".png" , ".png"},
                { ".jpeg", ".jpeg"},
                { ".jpg" , ".jpg"},
                { ".ico" , ".ico"},
                { ".gif" , ".gif"},
                { ".svg" , ".svg"},
                { ".appcache" , ".appcache"},
                { ".txt", ".txt"},
            };

            AsyncDownloader asyncDownloader;
            // When Config.AsyncWebUIDownload is set, downloads are queued and their results
            // collected after AwaitCompletion, rather than fetched one at a time.
            if (Config.AsyncWebUIDownload)
                asyncDownloader = new AsyncDownloader(this, MAX_RETRIES);
            else
                asyncDownloader = null;

            string[] lines;
            // writeDirectory only exists when something was written there in this update, such as
            // a new main page or manifest. Otherwise the manifest is still in readDirectory.
            if (Directory.Exists(writeDirectory))
                lines = File.ReadAllLines(Path.Combine(writeDirectory, manifestFile));
            else
                lines = File.ReadAllLines(Path.Combine(readDirectory, manifestFile));

            // Entries are downloaded only while this is true, and it starts false. The "CACHE
            // MANIFEST" header or a "CACHE:" line switches it on.
            bool cacheSection = false;
            bool immutable = false;
            // Declared outside the loop, but TryGetValue resets it for every entry whenever
            // fileInfoList is set.
            OfflineFileInfo previousVersion = null;
            foreach (string line in lines)
            {
                string l = line.Trim();
                if (string.IsNullOrEmpty(l))
                    continue;

                if (l.StartsWith("##SUBSECTION:"))
                {
                    // A subsection is skipped when any one of its space-separated names is in
                    // ignoreSections. For example, "##SUBSECTION: admin reports" is skipped if
                    // "reports" was added.
                    string[] ignoredSections = l.Substring("##SUBSECTION:".Length).Trim().Split(' ');
                    bool ignore = false;
                    foreach (var section in ignoredSections)
                    {
                        if (ignoreSection(section))
                        {
                            ignore = true;
                            break;
                        }
                    }
                    cacheSection = !ignore;
                }
                else if (l == "##START IMMUTABLE")
                {
                    // Entries between the immutable markers are recorded with Date "Immutable",
                    // and later requests for them are skipped once they are on disk.
                    immutable = true;
                }
                else if (l == "#END IMMUTABLE")
                {
                    immutable = false;
                }
                else if (l[0] == '#')
                {
                    // comment
                }
                else if ((l == "CACHE MANIFEST") || (l == "CACHE:"))
                {
                    cacheSection = true;
                    immutable = false;
                }
                else if ((l == "SETTINGS:") || (l == "NETWORK:") || (l == "FALLBACK:"))
                {
                    // Entries under these headers are not files to store, so they are skipped
                    // until the next cache header or subsection.
                    cacheSection = false;
                }
                else if (cacheSection)
                {
                    // Entries may be relative or absolute; both are resolved against manifestUri.
                    Uri uri = new Uri(manifestUri, l);

                    // Only entries on the same scheme and host as the web UI are accepted. One
                    // foreign entry throws and aborts the whole manifest.
                    if (uri.Scheme != weburi.Scheme ||
                        uri.Host != weburi.Host)
                    {
                        throw new Exception("Bad path");
                    }

                    // The relative entry becomes a backslash path under the manifest's folder, and
                    // that same key is used to look up the previous entry in the index.
                    string subPath = l.Replace('/', '\\');
                    if (manifestDirectory != null)
                    {
                        subPath = Path.Combine(manifestDirectory, subPath);
                    }

                    if (fileInfoList != null)
                        fileInfoList.TryGetValue(subPath, out previousVersion);

                    string extnPath = Path.GetExtension(subPath);

                    // We exclude all csv/excel/multimedia/presentation/audio/video files
                    if (allowedExtensions.ContainsKey(extnPath.ToLower()))
                    {
                        // Canonicalize is applied before the leading backslashes are trimmed, so
                        // the saved path is relative to writeDirectory.
                        subPath = PathEx.Canonicalize(subPath).TrimStart('\\');
                    }
                    else
                    {
                        Tracer.Web.Trace("Excluding the file {0} from download", subPath);
                        continue;
                    }

                    if (asyncDownloader != null)
                        asyncDownloader.QueueGetFile(uri, subPath, immutable, previousVersion);
                    else
                    {
                        OfflineFileInfo info = GetFileWithRetries(uri, subPath, immutable, previousVersion);
                        if (info == null)
                            accumulateUnmodified.Add(previousVersion);
                        else
                            files.Add(info.Path, info);
                    }
                }
            }

            if (asyncDownloader != null)
            {
                asyncDownloader.AwaitCompletion();
                foreach (AsyncDownloader.AsyncGetInfo job in asyncDownloader.CompletedJobs)
                {
                    if (job.info == null)
                    {
                        accumulateUnmodified.Add(job.oldinfo);
                    }
                    else
                    {
                        // Uses the indexer instead of Add, so a file listed twice in the manifest
                        // keeps the last completed download rather than throwing.
                        files[job.info.Path] = job.info;
                    }
                }
            }

            return files;
        }


        /// <summary>
        /// Two files with different lengths are reported as different without reading them.
        /// </summary>
        static private bool IdenticalFileContent(string path1, string path2)
        {
            FileInfo fi1 = new FileInfo(path1);
            FileInfo fi2 = new FileInfo(path2);
            if (fi1.Length != fi2.Length)
            {
                return false;
            }

            byte[] buffer1 = new byte[65536];
            byte[] buffer2 = new byte[65536];
            using (FileStream stream1 = new FileStream(path1, FileMode.Open, FileAccess.Read))
            {
                using (FileStream stream2 = new FileStream(path2, FileMode.Open, FileAccess.Read))
                {
                    // Both streams are read into buffers of the same size, and the bytes read from
                    // the second stream set how many bytes are compared.
                    ReadBytes(stream1, buffer1);
                    int numBytesRead2 = ReadBytes(stream2, buffer2);
                    for (int i = 0; i < numBytesRead2; i++)
                    {
                        if (buffer1[i] != buffer2[i])
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps reading until the buffer is full or the stream ends, because one Read call may
        /// return fewer bytes than asked. For a 100000-byte file and a 65536-byte buffer, it
        /// returns 65536.
        /// </summary>
        static private int ReadBytes(FileStream stream, byte[] buffer)
        {
            int start = 0;
            do
            {
                int length = buffer.Length - start;
                int n = stream.Read(buffer, start, length);
                if (n == 0)
                {
                    break;
                }
                start += n;
            }
            while (start != buffer.Length);
            return start;

        }

        /// <summary>
        /// Produces one index line: the path, then optional tab-separated Date= and ETag= fields.
        /// Empty values are left out, and ParseFileInfo then reads them back as null.
        /// </summary>
        static private string SerializeFileInfo(OfflineFileInfo manifiestInfo)
        {
            string line = manifiestInfo.Path;
            if (!string.IsNullOrEmpty(manifiestInfo.Date))
            {
                line = line + TAB + "Date=" + manifiestInfo.Date;
            }

            if (!string.IsNullOrEmpty(manifiestInfo.ETag))
            {
                line = line + TAB + "ETag=" + manifiestInfo.ETag;
            }
            return line;
        }

        // Line file location [\tDate=...t][\tETag=..]
        static OfflineFileInfo ParseFileInfo(string indexLine)
        {
            if (string.IsNullOrEmpty(indexLine) || indexLine[0] == '#')
            {
                return null;
            }

            string[] entries = indexLine.Split(TAB);
            string path;
            string date = null;
            string etag = null;
            if (entries.Length >= 1)
            {
                // String.Split always returns at least one element, so the path is taken from the
                // first field.
                path = entries[0].Trim();
            }
            else
            {
                return null;
            }

            for (int i = 1; i < entries.Length; i++)
            {
                string entry = entries[i];
                if (entry.StartsWith("Date=")) { date = entry.Substring("Date=".Length); }
                if (entry.StartsWith("ETag=")) { etag = entry.Substring("ETag=".Length); }
            }

            return new OfflineFileInfo(path, date, etag);
        }

        /// <summary>
        /// Finds the manifest path in the main page. When outPath is given, it also writes a
        /// cleaned copy of the page there.
        /// </summary>
        private string ProcessMainPageAndLocateManifest(string path, string outPath = null, Uri sourceUrl = null)
        {
            Tracer.Web.Trace("ProcessMainPageAndLocateManifest : inFile : {0} , outFile : {1} , sourceUrl : {2}", path, outPath, sourceUrl?.ToString());
            string content = File.ReadAllText(path);

            var appcacheisObsolete = false;

            // The leading space means only an attribute preceded by a space matches. The legacy
            // "manifest=" form is tried only when "_manifest=" is not found.
            Regex regex = new Regex(@" _manifest *= *");
            var match = regex.Match(content);
            if (!match.Success)
            {
                // Web pack has changed. Backward compatibility
                Regex regexTmp = new Regex(@" manifest *= *");
                match = regexTmp.Match(content);
                // If the appcache atrribute is not there, we ignore this and proceed
                appcacheisObsolete = true;
            }

            if (!match.Success)
            {
                // The html must contain the manifest file used for checking for updates
                throw new Exception("No Manifest file");
            }

            int start = match.Index;
            int end = match.Index + match.Length;

            // The character after '=' is taken as the quote, and the name runs to the next
            // occurrence of it. For example, ' _manifest="app.appcache"' gives sep '"' and the
            // manifest "app.appcache".
            char sep = content[end];
            int fileEnd = content.IndexOf(sep, end + 1);
            string manifestFile = content.Substring(end + 1, fileEnd - end - 1);

            if (outPath != null)
            {
                // Remove the cookie watch insert from NSG Server

                Regex removeNsgCookieWatch = new Regex(@"(<script src= */vpns/cookie_watch.js *> *</script>).*<head>", RegexOptions.Singleline);
                var removeCookieWatch = removeNsgCookieWatch.Match(content);
                if (!removeCookieWatch.Success)
                {
                    Regex removeNsgCookieWatch2 = new Regex("(<script src= *['\"] */vpns/cookie_watch.js *['\"] *> *</script>).*<head>", RegexOptions.Singleline);
                    removeCookieWatch = removeNsgCookieWatch2.Match(content);
                }
                if (!removeCookieWatch.Success)
                {
                    Regex removeNsgCookieWatch2 = new Regex("(<script src= *['\"] */vpns/cookie_watch.js *['\"] */>).*<head>", RegexOptions.Singleline);
                    removeCookieWatch = removeNsgCookieWatch2.Match(content);
                }
                if (removeCookieWatch.Success)
                {
                    // Only capture group 1, the script tag, is cut out; the text between it and
                    // <head> stays.
                    var cw = removeCookieWatch.Groups[1].Captures[0];
                    Tracer.Web.Trace("Remove NSG cookie_watch reference:{0}", cw.Value);
                    content = content.Substring(0, cw.Index) + content.Substring(cw.Index + cw.Length);
                }
                // Insert a comment specifying the url from which this page was saved.
                if (sourceUrl != null)
                {
                    var sourceUrlString = sourceUrl.AbsoluteUri.ToString();
                    // The URL length is written as four zero-padded digits; for example, a
                    // 27-character URL produces "(0027)" followed by the URL.
                    var comment = $"<!-- saved from url=({sourceUrlString.Length,4:D4}){sourceUrlString} -->\n";

                    int commentIndex = 0;
                    while (true)
                    {
                        commentIndex = content.IndexOf('<', commentIndex);
                        // check that a comment is not already present, and if there is, skip it
                        if (content[commentIndex + 1] != '!' || content[commentIndex + 2] == '-')
                        {
                            break;
                        }
                        commentIndex += 1;
                    }
                    content = content.Substring(0, commentIndex) + comment + content.Substring(commentIndex);
                }

                // For the legacy attribute, everything from its leading space through its closing
                // quote is removed from the written page. The manifest name is still returned.
                if (appcacheisObsolete)
                    content = content.Substring(0, start) + content.Substring(fileEnd + 1);
                Tracer.Web.Trace("Writing file: {0}", outPath);
                File.WriteAllText(outPath, content);
            }

            Tracer.Web.Trace("ProcessMainPageAndLocateManifest returned manifest : {0}", manifestFile);
            return manifestFile;
        }

        /// <summary>
        /// Any exception from GetFile is retried after a 10 ms pause; a 304 returns null and is not
        /// treated as a failure. After the last attempt the exception is rethrown.
        /// </summary>
        private OfflineFileInfo GetFileWithRetries(Uri uri, string outFile, bool immutable = false, OfflineFileInfo previousVersion = null)
        {
            Tracer.Web.Trace("GetFileWithRetries : uri : {0} , outFile : {1} , immutable : {2} , previousVersion ETAG : {3}", uri, outFile, immutable.ToString(), previousVersion?.ETag);
            int retries = 0;
            while (true)
            {
                try
                {
                    OfflineFileInfo info = GetFile(uri, outFile, immutable, previousVersion);
                    return info;
                }
                catch (Exception)
                {
                    if (retries > MAX_RETRIES)
                        throw;
                    Thread.Sleep(10);
                }
                ++retries;
            }
        }

        // Throws exception if outFile was nor writeable
        internal OfflineFileInfo GetFile(Uri uri, string outFile, bool immutable, OfflineFileInfo previousVersion = null)
        {
            

            // Fix : Amp encoding causing long loading time on LoadWebUI#fragment
            // triggers multiple store requests
            int index = uri.ToString().IndexOf('#');
            // The part after '#' is dropped, so requests differing only in fragment fetch the same
            // resource.
            if(index != -1)
            {
                uri = new Uri(uri.ToString().Substring(0,index));
            }

            if (previousVersion != null)
            {
                // A previous entry whose file is gone from readDirectory cannot be copied, so it
                // is dropped and the file is fetched without conditions.
                if (!File.Exists(Path.Combine(readDirectory, previousVersion.Path)))
                {
                    // Previous version was computed with retries on old version but the new version has broken html file. Boom!
                    previousVersion = null;
                } else if (previousVersion.IsImmutable && immutable)
                {
                    // An immutable file that is already present is reported unchanged without any
                    // request.
                    return null;
                }
            }

            using (IAuthManagerConnection connection = AuthManager.CreateConnection())
            {
                using (IAMHttpRequest req = connection.CreateAMHttpRequest())
                {
                    req.Uri = uri;
                    req.UserAgentSuffix = Utils.DefaultUserAgent;
                    req.AuthenticationFlags = AuthenticationFlags.AuthenticateServer | AuthenticationFlags.SendPreAuth;
                    req.Method = "GET";
                    // The reference URI comes from Provider.ConfigURL, so Provider must be set
                    // before any download.
                    req.ReferenceUri = new Uri(Provider.ConfigURL);
                    req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    req.Timeout = TimeSpan.FromSeconds(100);

                    if (previousVersion != null)
                    {
                        // If-Modified-Since is not sent for immutable entries, because their Date
                        // holds the "Immutable" marker rather than an HTTP date.
                        if (!previousVersion.IsImmutable && !string.IsNullOrEmpty(previousVersion.Date))
                        {
                            req.AddHeader(HttpRequestHeader.IfModifiedSince, previousVersion.Date);
                        }
                        if (!string.IsNullOrEmpty(previousVersion.ETag))
                        {
                            req.AddHeader(HttpRequestHeader.IfNoneMatch, previousVersion.ETag);
                        }
                    }
                    using (Tracer.DServices.Block(TraceKind.Info, "Do HTTP Request for {0}", req.Uri))
                    {
                        IAMHttpResponse response;
                        try
                        {
                            response = req.GetResponse();
                        }
                        catch (AuthManagerException e)
                        {
                            Tracer.DServices.Error("AuthManager Exception in GetResponse(): {0}", e.Message);
                            throw;
                        }
                        // Handle not modified
                        if (response.StatusCode == HttpStatusCode.NotModified)
                        {
                            // Null is the "not modified" signal; callers keep the previous entry
                            // and copy the old file.
                            return null;
                        }
                        // Handle error 
                        else if (response.StatusCode != HttpStatusCode.OK)
                        {
                            Tracer.DServices.Error("HTTP Response Code = {0}",response.StatusCode);
                            // Any status other than 200 or 304 throws, which makes
                            // GetFileWithRetries try again.
                            throw new Exception("HTTP Error");
                        }
                        // Got new file
                        else if (previousVersion != null)
                        {
                            Tracer.DServices.Trace("{0} has been modified on server and re-downloaded", req.Uri);
                        }
                        try
                        {
                            string outPath = Path.Combine(writeDirectory, outFile);
                            // GetFullPath resolves any ".." segments before the prefix check, so
                            // an entry that resolves outside writeDirectory is refused.
                            outPath = Path.GetFullPath(outPath);
                            if (!outPath.StartsWith(writeDirectory))
                            {
                                Tracer.Web.Trace("Security Exception. Cannot write to {0}", outPath);
                                throw new Exception("Security Exception. Cannot write to " + outPath);
                            }
                            Directory.CreateDirectory(Path.GetDirectoryName(outPath));
                        
                           
                            // Download response
                            byte[] buf = new byte[65536];
                            using (Stream resStream = response.GetResponseBodyStream())
                            {
                                // FileMode.Create truncates an existing file, so a retry replaces
                                // an earlier partial download.
                                using (FileStream file = new FileStream(outPath, FileMode.Create, FileAccess.Write))
                                {
                                    while (true)
                                    {
                                        int count = resStream.Read(buf, 0, buf.Length);
                                        if (count == 0)
                                        {
                                            break;
                                        }
                                        file.Write(buf, 0, count);
                                    }
                                }
                            }
                            // The entry is created from the response headers only after the body
                            // has been fully written.
                            OfflineFileInfo info = new OfflineFileInfo(outFile, immutable, response.Headers);
                            return info;
                        }
                        catch (AuthManagerException e)
                        {
                            Tracer.DServices.Error("AuthManager Exception in ReadResponseStream()/Headers: {0}", e.Message);
                            throw;
                        }
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// One index entry: a path relative to the site folder plus the validators for conditional
        /// requests. Date doubles as the immutable flag.
        /// </summary>
        public class OfflineFileInfo
        {
            public string Path;
            public string Date;
            public string ETag;
            private const string IMMUTABLE = "Immutable";

            public bool IsImmutable
            {
                get
                {
                    // The marker is stored in Date, so immutability is kept in _index.txt with no
                    // separate field.
                    return Date == IMMUTABLE;
                }
            }

            public OfflineFileInfo(string path, string date, string etag)
            {
                Path = path;
                Date = date;
                ETag = etag;
            }

            /// <summary>
            /// Headers are expected as "Name: value" strings. Only the first Last-Modified and ETag
            /// headers are used, and the matching is case-sensitive.
            /// </summary>
            public OfflineFileInfo(string Path, bool immutable, IList<string> headers)
            {
                this.Path = Path;
                if (immutable)
                {
                    this.Date = IMMUTABLE;
                }
                else
                {
                    string lastModified = headers.FirstOrDefault(h => h.StartsWith("Last-Modified:"));
                    if (lastModified != null)
                    {
                        // Everything after the first colon is kept, so a date such as "Mon, 01 Jan
                        // 2024 10:00:00 GMT" keeps its inner colons.
                        this.Date = lastModified.Substring(lastModified.IndexOf(':') + 1).Trim();
                    }
                }
                string etag = headers.FirstOrDefault(h => h.StartsWith("ETag:"));
                if (etag != null)
                {
                    // The ETag value is stored exactly as received, quotes included, and sent back
                    // unchanged in If-None-Match.
                    this.ETag = etag.Substring(etag.IndexOf(':') + 1).Trim();
                }
            }
        }
    }
}
