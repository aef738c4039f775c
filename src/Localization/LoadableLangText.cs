/*
 * Loads one localization text for a target language, either from a URL or from Unity Resources. It
 * parses the text with LocalizationText.TryParse into result and reports through the onDone
 * callback. For URLs it first tries a parsed copy in the temporary cache folder. On a miss it
 * downloads with WWW, parses, calls back, and only then writes the downloaded text to the cache. A
 * cached file that no longer parses is deleted.
 */
using System;
using System.Collections;
using System.IO;
using OBTAVEL.Resource;
using UnityEngine;

namespace OBTAVEL.Localization
{
    /// <summary>
    /// Loads raw text (XML or JSON) from network or resources.
    /// </summary>
    public class LoadableLangText : LoadableObject
    {
        public delegate void LoadResult(LocalizationText result, bool successfully, Languages.Language lang);

        public LocalizationText result;

        private readonly TextFormat format;
        private readonly Languages.Language targetLang;
        private readonly LoadResult onDone;

        public override float progress
        {
            get { return Mathf.Repeat(Time.time, 1); /* fancy spinning text. */}
        }

        /// <summary>
        /// Creates LoadableLangText object.
        /// </summary>
        /// <param name="path">Path to resource. From resources: MySubFolder/File(without extension!); from web: URL</param>
        /// <param name="format">TextFormat.</param>
        /// <param name="targetLang"></param>
        public LoadableLangText(PathInfo path, TextFormat format, LoadResult onDone, Languages.Language targetLang = Languages.Language.None)
            : base(path.BuildResource(targetLang, true, false))
        {
            // On an unsupported format the constructor returns early and leaves onDone unset, so
            // no result is ever reported for this loader.
            if (format == TextFormat.Automatic || format == TextFormat.Obsolete)
            {
                Debug.LogError("LoadableLangText: are not supported text format " + format);
                return;
            }

            this.targetLang = targetLang;
            this.format = format;
            this.onDone = onDone;
        }

        protected override IEnumerator GetInstruction()
        {
            //from internet
            if (IsValidURL())
            {
                string cachePath;
                // A cache hit has already called onDone inside LoadFromCache, so the coroutine
                // ends without using the network. On a miss, cachePath is still filled in for the
                // later write.
                if (LoadFromCache(out cachePath))
                    yield break;

                // The format's extension is appended only for the download; the cache path is
                // built from the bare identifier.
                using (WWW www = new WWW(identifier + LocalizationManager.FileExtension(format)))
                {
                    yield return www;
                    while (!www.isDone)
                        yield return null;

                    string content = null;
                    var done = false;

                    if (string.IsNullOrEmpty(www.error))
                    {
                        content = www.text;
                        if (!string.IsNullOrEmpty(content))
                            done = LocalizationText.TryParse(content, format, out result, targetLang.ToString());
                    }

                    // onDone runs on every download outcome. done is false on a network error, an
                    // empty body or a parse failure, and result then keeps its previous value.
                    if (onDone != null)
                        onDone(result, done, targetLang);

                    // Yields one frame between the callback and the cache write.
                    yield return null;

                    try
                    {
                        // Only content that parsed is written, so this path caches no text that
                        // failed TryParse.
                        if (done)
                            File.WriteAllText(cachePath, content);
                    }
                    catch (Exception ex)
                    {
                        ex.LogException("LoadableLangText: Write cache error:");
                    }
                }
            }
            else
            {
                // LoadFromResources calls onDone itself on success, so only failure is reported
                // here.
                if(!LoadFromResources())
                {
                    if (onDone != null)
                        onDone(null, false, targetLang);
                }
            }
        }

        #region loading operations
        /// <summary>
        /// Resources.Load takes the identifier without a file extension. A missing asset or a parse
        /// failure returns false without calling onDone.
        /// </summary>
        public bool LoadFromResources()
        {
            var done = false;
            try
            {
                var asset = Resources.Load<TextAsset>(identifier);
                if (asset)
                    done = LocalizationText.TryParse(asset.text, format, out result, targetLang.ToString());
            }
            catch (Exception ex)
            {
                ex.LogException("LoadableLangText: could not read resources " + identifier + "\n");
            }

            if (done && onDone != null)
                onDone(result, done, targetLang);

            return done;
        }

        /// <summary>
        /// Returns true and calls onDone only when the cached file exists, is non-empty and parses.
        /// Otherwise any file present is deleted, so the next run downloads again. cachedPath is
        /// set in every case.
        /// </summary>
        public bool LoadFromCache(out string cachedPath)
        {
            var done = false;
            cachedPath = GetCachePath(identifier);
            if (File.Exists(cachedPath))
            {
                string file;
                try
                {
                    file = File.ReadAllText(cachedPath);
                }
                catch (Exception ex)
                {
                    ex.LogException("LoadableLangText: Read cache error:");
                    file = null;
                }

                if (!string.IsNullOrEmpty(file))
                    done = LocalizationText.TryParse(file, format, out result, targetLang.ToString());

                if (done)
                {
                    if (onDone != null)
                        onDone(result, true, targetLang);
                    return true;
                }
                else
                {
                    try
                    {
                        File.Delete(cachedPath);
                    }
                    catch (Exception ex)
                    {
                        ex.LogException("LoadableLangText: Delete cache error:");
                    }
                }
            }
            return done;
        }
        #endregion

        #region cache
        /// <summary>
        /// For example, url ".../texts/en" with app version "1.2" gives
        /// "&lt;temporaryCachePath&gt;/CachedText/en1.2.t". Because the version is in the name,
        /// caches from other app versions are not picked up. The folder is created on demand.
        /// </summary>
        public static string GetCachePath(string url)
        {
            var path = Application.temporaryCachePath + "/CachedText/";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path + Path.GetFileName(url) + Application.version + ".t";
        }

        #endregion
    }
}
