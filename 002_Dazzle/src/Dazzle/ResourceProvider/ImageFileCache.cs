/*
 * Maps cache keys to image files in Config.ImageCacheDir, building the in-memory map lazily from
 * the directory on the first Get or Put. Every read, write and flush runs under one lock, so map
 * updates and file writes never interleave between threads. Put writes a PNG named after the key
 * and records its path, Get returns the recorded path or reports a miss, and Flush empties the map
 * and deletes the directory's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dazzle.Logger;
using System.Drawing;
using System.Drawing.Imaging;

namespace Dazzle.ResourceProvider
{
    public static class ImageFileCache
    {
        static object s_cacheLock = new object();
        static Dictionary<string, string> s_cache;
        /// <summary>
        /// Sentinel returned by _Get on a miss, so an absent key is told apart from a stored path;
        /// the public Get overloads turn it into null or false.
        /// </summary>
        const string FlagNoSuchObject = ":::::flagNoSuchObject";
        /// <summary>
        /// One shared 1x1 bitmap, written whenever Put gets no image, so the key still ends up with
        /// a file.
        /// </summary>
        static readonly Bitmap s_noBitmap = new Bitmap(1, 1);

        /// <summary>
        /// Called only with s_cacheLock held. Indexes .bmp and .png files by name without
        /// extension, so "abc.png" is found under key "abc"; if both abc.bmp and abc.png exist, the
        /// one listed later wins. A null cache directory leaves the map empty.
        /// </summary>
        static void PopulateCache()
        {
            s_cache = new Dictionary<string, string>();
            if (Config.ImageCacheDir != null)
            {
                if (!Directory.Exists(Config.ImageCacheDir))
                    Directory.CreateDirectory(Config.ImageCacheDir);
                foreach (string f in Directory.GetFiles(Config.ImageCacheDir))
                {
                    if (f.EndsWith(".bmp"))
                    {
                        string key = Path.GetFileNameWithoutExtension(f);
                        s_cache[key] = f;
                    }
                    else if (f.EndsWith(".png"))
                    {
                        string key = Path.GetFileNameWithoutExtension(f);
                        s_cache[key] = f;
                    }
                }
            }
        }

        /// <summary>
        /// From some text (typically, a resource name), generate a key that
        /// can be used to look up an image file in the cache.
        /// </summary>
        public static string GetKey(string text)
        {
            return Utils.StrongIDFromName(text, 20);
        }

        public static bool Get(string key, out string data)
        {
            string s = _Get(key);
            if (s == FlagNoSuchObject)
            {
                data = null;
                return false;
            }
            data = s;
            return true;
        }

        public static string Get(string key)
        {
            string s = _Get(key);
            if (s == FlagNoSuchObject)
                return null;
            return s;
        }

        /// <summary>
        /// Shared lookup for both Get overloads; the first call of any Get or Put fills the map.
        /// </summary>
        static string _Get(string key)
        {
            lock (s_cacheLock)
            {
                if (s_cache == null)
                {
                    PopulateCache();
                }
                string val;
                if (s_cache.TryGetValue(key, out val))
                {
                    return val;
                }
                else
                {
                    return FlagNoSuchObject;
                }
            }
        }

        /// <summary>
        /// Adds an Image file to the Cache. The image file is
        /// given a name which is a combination of the cache directory
        /// and the cache key.
        /// </summary>
        /// <param name="key">Key to index into cache.</param>
        /// <param name="data">Image to store. Can be null.
        /// If so, a blank placeholder image is written instead. An existing
        /// file will be overwritten.
        /// </param>
        /// <returns>Image file name.</returns>
        public static string Put(string key, Image data)
        {
            // The path is built before locking and returned even if the save fails, in which case
            // the map is left as it was.
            string filename = Path.Combine(Config.ImageCacheDir, key + ".png");
            lock (s_cacheLock)
            {
                if (s_cache == null)
                {
                    PopulateCache();
                }
                try
                {
                    if (data == null)
                        data = s_noBitmap; 
                    // The old file is deleted first, so the new image replaces any earlier one for
                    // the same key.
                    if (File.Exists(filename))
                        File.Delete(filename);
                    data.Save(filename, ImageFormat.Png);
                    s_cache[key] = filename;
                    return filename;
                }
                catch (Exception ex)
                {
                    Tracer.Icon.UninterestingError(ex, "Failed to overwrite bitmap");
                }
            }
            return filename;
        }

        public static string Put(string key, byte[] pngData)
        {
            // A null byte array takes the Image overload, so it gets the placeholder bitmap too.
            if (pngData == null)
                return Put(key, null as Image);
            string filename = Path.Combine(Config.ImageCacheDir, key + ".png");
            lock (s_cacheLock)
            {
                if (s_cache == null)
                {
                    PopulateCache();
                }
                try
                {
                    if (File.Exists(filename))
                        File.Delete(filename);
                    File.WriteAllBytes(filename, pngData);
                    s_cache[key] = filename;
                    return filename;
                }
                catch (Exception ex)
                {
                    Tracer.Icon.UninterestingError(ex, "Failed to overwrite bitmap");
                }
            }
            return filename;
        }

        public static void Flush()
        {
            lock (s_cacheLock)
            {
                // Reset to an empty dictionary, not null, so later lookups do not rescan the
                // directory; only keys Put after the flush are found again.
                s_cache = new Dictionary<string, string>();
                if (Config.ImageCacheDir != null)
                {
                    if (Directory.Exists(Config.ImageCacheDir))
                    {
                        foreach (string f in Directory.GetFiles(Config.ImageCacheDir))
                        {
                            // Each failed delete is logged and skipped so the remaining files are
                            // still removed.
                            try
                            {
                                File.Delete(f);
                            }
                            catch (Exception ex)
                            {
                                Tracer.Icon.Error(ex, "Error - ignore");
                            }
                        }
                    }
                }
            }
        }
    }
}
