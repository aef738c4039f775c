/*
 * Captures screenshots by hotkey. The resized hotkey starts a coroutine that switches the window
 * through each accepted entry of resolutions, saves a PNG at each one, then restores the starting
 * size. It raises OnScreenShutter before and after the sequence. An optional second hotkey saves a
 * single shot at the current size. InitKeys must run first to register the keys with KeyListener.
 */
using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL.Utility
{
    [Serializable]
    public struct ScreenResolution
    {
        public int width;
        public int height;
        public int scale;

        public ScreenResolution(int width, int height, int scale)
        {
            this.width = width;
            this.height = height;
            this.scale = scale;
        }

        /// <summary>
        /// Size is multiplied by scale and swapped for portrait; for example, (1104, 621, 2) gives
        /// "(2208x1242)" in landscape and "(1242x2208)" in portrait.
        /// </summary>
        public string ToString(bool isHorizontal)
        {
            if(isHorizontal)
                return String.Format("({0}x{1})", width*scale, height*scale);
            return String.Format("({0}x{1})", height * scale, width * scale);
        }

        /// <summary>
        /// Orientation swaps width and height. With lock_aspects, a size whose aspect ratio differs
        /// from the screen's by more than 0.1 is refused and nothing changes. For example,
        /// 1366x1024 (about 1.33) is skipped on a 16:9 screen (about 1.78). Accepted sizes are set
        /// in windowed mode.
        /// </summary>
        public bool SetScreen(float screenAspect, bool isHorizontal, bool lock_aspects)
        {
            int _width = isHorizontal ? width : height;
            int _height = isHorizontal ? height : width;

            if (lock_aspects)
            {
                float aspect = (float)_width / _height;

                if (Math.Abs(aspect - screenAspect) > 0.1f)
                {
                    Debug.LogWarning(string.Format("The current aspect ratio[{0}] is too different from the required ({1}x{2})[{3}]", screenAspect, _width, _height, aspect));
                    return false;
                }
            }

            Screen.SetResolution(_width, _height, false);
            return true;
        }
    }


    public class ScreenShootTaker
    {
        public const string editorHotkeyPref = "ScreenShotDefaultKey";
        
        /// <summary>
        /// Base sizes are given in landscape order. scale is passed to ScreenCapture as the size
        /// multiplier, so saved images are scale times the window size.
        /// </summary>
        public ScreenResolution[] resolutions = new[]
        {
            new ScreenResolution(1280, 720, 1),
            new ScreenResolution(1104, 621, 2),
            new ScreenResolution(1366, 1024, 2)
        };

        #region screenShutter

        public Action<bool> OnScreenShutter;
        /// <summary>
        /// Blocks a second capture sequence while one is running; ScreenCaptureAction sets it back
        /// to true at the end.
        /// </summary>
        private bool canGetShot = true;

        bool lockingAspects;
        
        KeyCode resizedCaptureHotkey;
        KeyCode defaultCaptureHotkey;
        
        public void InitKeys(KeyCode notResizedCapture = KeyCode.None)
        {
            resizedCaptureHotkey = OBTAVELSettings.settings.resized_capture_hotkey;
            KeyListener.AddKey(resizedCaptureHotkey, TakeScreenShot);

            lockingAspects = OBTAVELSettings.settings.locking_capture_aspects;

            if (notResizedCapture != KeyCode.None)
            {
                defaultCaptureHotkey = notResizedCapture;
                KeyListener.AddKey(notResizedCapture, TakeDefaultScreenShot);
            }
        }
        
        /// <summary>
        /// Starts the coroutine only for the resized hotkey and only when no sequence is running.
        /// </summary>
        public void TakeScreenShot(KeyCode key)
        {
            if (key == resizedCaptureHotkey && canGetShot)
            {
                canGetShot = false;
                CoroutineHandler.Start(ScreenCaptureAction());
            }
        }

        private void TakeDefaultScreenShot(KeyCode key)
        {
            if (key == defaultCaptureHotkey)
            {
                string shotName = "Sccreenshot_" + DateTime.Now.ToString("HH-mm-ss");
                Debug.Log("Screen shot taken: " + shotName);

                string fileName = shotName + String.Format("({0}x{1})", Screen.width, Screen.height) + ".png";
                ApplyScreenshot(fileName, 1);
            }
        }

        IEnumerator ScreenCaptureAction()
        {
            string shotName = "Sccreenshot_" + DateTime.Now.ToString("HH-mm-ss");
            Debug.Log("Screen shot taken: " + shotName);

            if (OnScreenShutter != null) OnScreenShutter(true);

            // The starting size is recorded before any change so it can be restored at the end.
            ScreenResolution defaultResolution = new ScreenResolution(Screen.width, Screen.height, 1);
            float defaultAspect = (float)Screen.width/Screen.height;
            // An aspect ratio above 1 counts as landscape; a square screen counts as portrait.
            bool isHorizontal = defaultAspect > 1;

            yield return new WaitForEndOfFrame();

            for (int i = 0; i < resolutions.Length; i++)
            {
                if (resolutions[i].SetScreen(defaultAspect, isHorizontal, lockingAspects))
                {
                    string fileName = shotName + resolutions[i].ToString(isHorizontal) + ".png";
                    // End-of-frame waits around each capture place it a frame after SetScreen and
                    // keep the next resize out of that frame.
                    yield return new WaitForEndOfFrame();
                    ApplyScreenshot(fileName, resolutions[i].scale);
                    yield return new WaitForEndOfFrame();
                }
            }

            // Restores the starting size in windowed mode, as SetScreen does.
            Screen.SetResolution(defaultResolution.width, defaultResolution.height, false);             
            if (OnScreenShutter != null) OnScreenShutter(false);

            canGetShot = true;
        }

        void ApplyScreenshot(string name, int scale)
        {
            ScreenCapture.CaptureScreenshot(name, scale);
        }


        
        #endregion
    }
}
