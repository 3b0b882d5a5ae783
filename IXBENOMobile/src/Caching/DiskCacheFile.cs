/*
 * Keeps one value of type T in a folder as compressed JSON, with a sidecar file that holds the
 * time of the last save as text. Every disk step goes through ResourceHelper.RunExclusively with
 * the same category and the paths it touches. Content is the in-memory copy: Load replaces it from
 * disk, Save writes it out, and Delete removes both files and resets it to default.
 * GetLastWriteTime reads only the sidecar, so a caller can judge the age of the cached value
 * without decompressing it.
 */
using IXBENO.Mobile.Helpers;
using IXBENO.Mobile.Service.Models;
using IXBENO.Mobile.Service.Models.Vehicle;
using System;
using System.IO;
using Xamarin.Forms;

namespace IXBENO.Mobile.Caching
{
    /// <summary>
    /// T must round-trip through ToJson and FromJson, because Save and Load convert it both ways.
    /// </summary>
    public class DiskCacheFile<T>
    {
        /// <summary>
        /// Passed to every RunExclusively call this instance makes.
        /// </summary>
        private readonly ResourceLockCategory _category;

        private readonly string _contentFile;

        private readonly string _folder;

        private readonly string _lastWriteTimeFile;

        public DiskCacheFile(ResourceLockCategory category, string cacheFolder, string fileName)
        {
            this._contentFile = fileName;

            // The sidecar name is the content name plus ".lastwritetime". For "cars.json" it is
            // "cars.json.lastwritetime", in the same folder.
            this._lastWriteTimeFile = fileName + ".lastwritetime";

            this._folder = cacheFolder;

            this._category = category;

            // The folder is checked once here and again inside the exclusive action, because
            // another caller may create it in between. Only the folder path is listed as a
            // resource.
            if (!Injection.IO.DirectoryExists(cacheFolder))
            {
                ResourceHelper.RunExclusively("DiskCacheFile<" + typeof(T).Name + ">.constructor", category,
                    action: () =>
                    {
                        if (!Injection.IO.DirectoryExists(cacheFolder))
                        {
                            Injection.IO.CreateDirectory(cacheFolder);
                        }
                    },
                    resources: cacheFolder //nothing else could possibly contend
                    );
            }
        }

        /// <summary>
        /// The constructor does not read it from disk. It stays default until Load runs or a caller
        /// sets it.
        /// </summary>
        public T Content { get; set; }

        public void Delete()
        {
            var contentPath = Path.Combine(new[] { this._folder, this._contentFile });
            var lastWriteTimePath = Path.Combine(new[] { this._folder, this._lastWriteTimeFile });

            ResourceHelper.RunExclusively("DiskCacheFile<" + typeof(T).Name + ">.Delete", this._category,
                action: () =>
                {
                    if (Injection.IO.FileExists(contentPath))
                    {
                        Injection.IO.DeleteFile(contentPath);
                    }

                    if (Injection.IO.FileExists(lastWriteTimePath))
                    {
                        Injection.IO.DeleteFile(lastWriteTimePath);
                    }
                },
                resources: new[] { contentPath, lastWriteTimePath }
            );

            // Reset after the files are gone, outside the exclusive action.
            this.Content = default(T);
        }

        public T Load()
        {
            var contentPath = Path.Combine(new[] { this._folder, this._contentFile });
            var lastWriteTimePath = Path.Combine(new[] { this._folder, this._lastWriteTimeFile });

            ResourceHelper.RunExclusively("DiskCacheFile<" + typeof(T).Name + ">.Load", this._category,
                action:
                    () =>
                    {
                        try
                        {
                            var fileExists = Injection.IO.FileExists(contentPath);

                            // With no content file, the sidecar is set to DateTime.MinValue.
                            // GetLastWriteTime then reports the cache as never written, even if an
                            // older stamp was left behind.
                            if (!fileExists)
                            {
                                Injection.IO.WriteAllText(lastWriteTimePath, DateTime.MinValue.ToString());
                            }

                            // Cleared first, so an empty file or a failed read leaves default
                            // rather than the previous value.
                            this.Content = default(T);

                            var text = fileExists
                                ? Injection.IO.ReadAllText(contentPath)
                                : string.Empty;

                            // An empty content file is treated like a missing one and gives
                            // default.
                            if (text.Length > 0)
                            {
                                this.Content = CompressionHelper.Decompress(text).FromJson<T>();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors are logged with the path and rethrown, unlike Save, which
                            // swallows them.
                            DiskCache.LogError(ex, "error while loading " + contentPath);
                            throw;
                        }
                    },
                resources: new[] { contentPath, lastWriteTimePath }
            );

            return this.Content;
        }

        /// <summary>
        /// overrideContent is written as given, without compression. Load decompresses, so the text
        /// must already be in compressed form for Load to read it back.
        /// </summary>
        public void Save(string overrideContent = null)
        {
            try
            {
                var contentPath = Path.Combine(new[] { this._folder, this._contentFile });
                var lastWriteTimePath = Path.Combine(new[] { this._folder, this._lastWriteTimeFile });

                ResourceHelper.RunExclusively("DiskCacheFile<" + typeof(T).Name + ">.Save", this._category,
                    action: () =>
                    {
                        Injection.IO.WriteAllText(contentPath, overrideContent != null ? overrideContent : CompressionHelper.Compress(this.Content.ToJson()));
                        // The stamp is local time in the current culture's format, which
                        // DateTime.TryParse in GetLastWriteTime reads back under the same culture.
                        Injection.IO.WriteAllText(lastWriteTimePath, DateTime.Now.ToString());

                    },
                    resources: new[] { contentPath, lastWriteTimePath }
                );
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller gets no signal that the save
                // failed.
                DiskCache.LogError(ex);
            }
        }

        public DateTime GetLastWriteTime()
        {
            var lastWriteTimePath = Path.Combine(new[] { this._folder, this._lastWriteTimeFile });
            // Stays DateTime.MinValue when the sidecar is missing or its text does not parse.
            var retVal = DateTime.MinValue;

            ResourceHelper.RunExclusively("DiskCacheFile<" + typeof(T).Name + ">.GetLastWriteTime", this._category,
                action: () =>
                {
                    if (Injection.IO.FileExists(lastWriteTimePath))
                    {
                        var lastWriteString = Injection.IO.ReadAllText(lastWriteTimePath);
                        var lwt = DateTime.MinValue;
                        if (DateTime.TryParse(lastWriteString, out lwt))
                        {
                            retVal = lwt;
                        }
                    }
                },
                resources: new[] { lastWriteTimePath }
            );

            return retVal;
        }
    }
}
