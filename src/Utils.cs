/*
 * Shared helpers: a persistent install ID and saved timestamps in PlayerPrefs, an AsyncOperation
 * completion hook, and exception logging with a prefix. It also has a CanvasGroup fade coroutine,
 * texture loading and PNG encoding, copying or in-place shuffles, enum parsing with a fallback,
 * and debug dumps of lists and dictionaries. PlayerPrefs writes here hand saving to
 * NextFrameCall.SavePrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OBTAVEL.Utility;
using UnityEngine;

namespace OBTAVEL
{
    public static class Utils
    {
        /// <summary>
        /// A GUID is generated on every call but stored only the first time. After that the saved
        /// "UID" is returned, so the ID stays the same across sessions until prefs are cleared.
        /// </summary>
        public static string GetUID()
        {
            var uid = Guid.NewGuid().ToString();
            if (PlayerPrefs.HasKey("UID"))
            {
                uid = PlayerPrefs.GetString("UID");
            }
            else
            {
                PlayerPrefs.SetString("UID", uid);
                NextFrameCall.SavePrefs();
            }
            return uid;
        }

        /// <summary>
        /// Установить текущий момент времени по ключу
        /// </summary>
        /// <param name="prefKey">Ключ</param>
        public static void SetCurrentTimeToPref(string prefKey)
        {
            // Stored as DateTime.ToBinary text, which keeps the local/UTC kind, so readers must
            // decode it with FromBinary, as HasTimePassed does.
            PlayerPrefs.SetString(prefKey, DateTime.Now.ToBinary().ToString());
            NextFrameCall.SavePrefs();
        }

        /// <summary>
        /// Проверка прошло ли определенное количество дней с сохраненной даты
        /// </summary>
        /// <param name="prefKey">Ключ</param>
        /// <param name="days">Количесво дней</param>
        /// <param name="defVal">Значение по умолчанию, если в предах нет нужного ключа</param>
        public static bool HasTimePassed(string prefKey, int days, bool defVal = true)
        {
            // Missing, empty or unparsable values return defVal. For example, with days = 2 a time
            // saved at 10:00 on day 1 counts as passed only after 10:00 on day 3, since the
            // comparison is strict.
            var strDate = PlayerPrefs.GetString(prefKey, string.Empty);
            if (string.IsNullOrEmpty(strDate))
                return defVal;

            DateTime oldDate;
            try
            {
                oldDate = DateTime.FromBinary(Int64.Parse(strDate));
            }
            catch
            {
                return defVal;
            }

            oldDate = oldDate.AddDays(days);
            return (DateTime.Compare(DateTime.Now, oldDate) > 0);
        }

        /// <summary>
        /// Executes provided action when AsyncOperation is finished. 
        /// NB! This method will NOT prevent the scene from loading - it's done by 
        /// AsyncOperation itself. Provided method will be called after the scene is opened.
        /// This method is analogue of jQuery.Done :)
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static LoadableAsyncOperation OnComplete(this AsyncOperation operation, Action<AsyncOperation> callback)
        {
            // A null callback throws even when the operation has already finished.
            if (callback == null)
                throw new ArgumentNullException("callback");

            // A finished operation runs the callback at once and returns a wrapper built with
            // null. Otherwise the callback is registered on a wrapper of the operation.
            if (operation.isDone)
            {
                callback(operation);
                return new LoadableAsyncOperation(null);
            }

            return new LoadableAsyncOperation(operation).OnComplete(callback);
        }

        /// <summary>
        /// extension method to log exception, like Debug.LogError
        /// </summary>
        /// <param name="e">Exception</param>
        /// <param name="prefix">Make sure to leave "\n" at the end of prefix, so stack trace will be displayed from you next format string</param>
        public static void LogException(this Exception e, string prefix)
        {
            // Wraps the exception in CatchedException with the prefix, then logs it through
            // Debug.LogException.
            Debug.LogException(new CatchedException(prefix, e));
        }

        /// <summary>
        /// Coroutine that the caller must start. The rate is chosen so the change from the starting
        /// alpha takes duration seconds of unscaled time; from 1 to 0 over 0.5 s the rate is 2 per
        /// second. The object is activated first when fading in to near 1, and deactivated at the
        /// end when fading out to near 0.
        /// </summary>
        public static IEnumerator FadeAction(this CanvasGroup group, float target, float duration, Action callback, bool toggle_object = true)
        {
            target = Mathf.Clamp01(target);
            if (toggle_object && target > 0.99f) 
                group.gameObject.SetActive(true);
            
            if (duration > 0)
            {
                var multiplier = 1/duration * Mathf.Abs(group.alpha - target);

                // Exact equality can end the loop because MoveTowards returns the target itself
                // once it is within one step.
                while (group.alpha != target)
                {
                    group.alpha =
                        Mathf.MoveTowards(group.alpha, target, Time.unscaledDeltaTime * multiplier);
                    yield return null;
                }
            }
            else
            {
                group.alpha = target;
            }
            
            if (toggle_object && target < 0.01f)
                group.gameObject.SetActive(false);
            if (callback != null)
                callback();
        }

        public static Texture2D CreateTexture2D(byte[] data)
        {
            Texture2D picture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // LoadImage resizes the texture to the decoded image's dimensions.
            picture.LoadImage(data);
            picture.filterMode = FilterMode.Trilinear;
            return picture;
        }

        public static byte[] EncodeTexture(Texture2D texture)
        {
            return texture.EncodeToPNG();
        }

        /// <summary>
        /// Fisher-Yates shuffle from the end: each step swaps position n-1 with a random index in
        /// [0, n-1] using Unity's Random. By default it works on a copy; with create_copy false it
        /// shuffles the given list and returns it.
        /// </summary>
        public static List<T> Shuffle<T>(this List<T> list, bool create_copy = true)
        {
            var n = list.Count;
            var trg = create_copy ? new List<T>(list) : list;

            while (n > 0)
            {
                var indexToSwap = UnityEngine.Random.Range(0, n);
                n--;
                var tempvalue = trg[n];
                trg[n] = trg[indexToSwap];
                trg[indexToSwap] = tempvalue;
            }
            return trg;
        }

        /// <summary>
        /// Same algorithm for arrays, copying through CopyArray by default.
        /// </summary>
        public static T[] Shuffle<T>(this T[] array, bool create_copy = true)
        {
            var n = array.Length;
            var trg = create_copy ? array.CopyArray() : array;

            while (n > 0)
            {
                var indexToSwap = UnityEngine.Random.Range(0, n);
                n--;
                var tempvalue = trg[n];
                trg[n] = trg[indexToSwap];
                trg[indexToSwap] = tempvalue;
            }
            return trg;
        }

        /// <summary>
        /// Shallow copy, so elements of reference type are shared with the source.
        /// </summary>
        public static T[] CopyArray<T>(this T[] array)
        {
            int n = array.Length;
            var copy = new T[n];
            Array.Copy(array, copy, n);
            return copy;
        }

        /// <summary>
        /// Parsing ignores case, and any failure, null included, returns defaultValue. Numeric text
        /// such as "2" parses to that underlying value even if no member has it.
        /// </summary>
        public static T ToEnum<T>(this string value, T defaultValue) where T : struct, IConvertible
        {
            try
            {
                return (T)Enum.Parse(typeof(T), value, true);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string ConvertToString<T>(this IList<T> arr)
        {
            string res = "Length = " + arr.Count + "\n";
            for (int i = 0; i < arr.Count; i++)
            {
                res += i + ":\t" + arr[i].ToString() + "\n";
            }
            return res;
        }

        public static string ConvertToString<T1, T2>(this Dictionary<T1, T2> dic)
        {
            string res = "count = " + dic.Count + "\n";
            foreach (var item in dic)
            {
                res += item.Key.ToString() + " : " + item.Value.ToString() + "\n";
            }
            return res;
        }

        /// <summary>
        /// Stores the enum's ToString name, so lookups must use that same string.
        /// </summary>
        public static void Add(this HashSet<string> list, Enum value)
        {
            list.Add(value.ToString());
        }
    }
}
