/*
 * Tests for the billing, utility and device services, each run through EngineTest's Frames,
 * NextRun, log and StandIn helpers. PurchaseTests subscribes recorders to BillingManagerBase's
 * static events in its constructor and removes them in Dispose, so every test starts with no
 * provider hook attached and an empty record. UtilsTests and DeviceTests drive frames and input,
 * then check files, log text and values read back through NextRun by reflection, which show what
 * is saved and survives into the next run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OBTAVEL.IAP;
using OBTAVEL.SceneManagement;
using OBTAVEL.Utility;
using UnityEngine;
using Xunit;

namespace OBTAVEL.Tests
{
    public class PurchaseTests : EngineTest, IDisposable
    {
        /// <summary>The game's payment provider: it confirms every purchase and restore asked of it.</summary>
        class TestStore : BillingManagerBase
        {
            /// <summary>
            /// Success is reported before Buy returns, so the purchase test can read the recorded
            /// events right after Purchase.
            /// </summary>
            public static void Buy(ProductProperties product)
            {
                PurchaseSucceded(product.sku);
            }

            /// <summary>
            /// The tests pass this both an sku missing from the product list and a known one.
            /// </summary>
            public static void Cancel(string sku)
            {
                PurchaseCanceled(sku);
            }

            public static void Restore()
            {
                ResultProductsRestore(true);
            }
        }

        /// <summary>
        /// Each listener appends one string, so a single assertion checks which events fired and in
        /// what order; xUnit makes a new instance per test, so the list starts empty.
        /// </summary>
        readonly List<string> heard = new List<string>();

        /// <summary>
        /// The product list is replaced with one non-consumable product named "noads" with sku
        /// "sku.noads"; the provider hooks are left unset so each test decides whether a provider
        /// exists.
        /// </summary>
        public PurchaseTests()
        {
            OBTAVELSettings.settings.products_SKU = new[] { new ProductProperties("noads", "sku.noads", ProductType.NonConsumable, true) };
            BillingManagerBase.OnToggleADS += OnAds;
            BillingManagerBase.OnPurchaseSucceded += OnSucceded;
            BillingManagerBase.OnPurchaseCanceled += OnCanceled;
            BillingManagerBase.OnPurchaseFailure += OnFailure;
            BillingManagerBase.OnResultProductsRestore += OnRestored;
        }

        /// <summary>
        /// The events are static, so without these removals handlers from earlier test instances
        /// would keep firing, and a provider hook would stay attached in later tests.
        /// </summary>
        public void Dispose()
        {
            BillingManagerBase.OnToggleADS -= OnAds;
            BillingManagerBase.OnPurchaseSucceded -= OnSucceded;
            BillingManagerBase.OnPurchaseCanceled -= OnCanceled;
            BillingManagerBase.OnPurchaseFailure -= OnFailure;
            BillingManagerBase.OnResultProductsRestore -= OnRestored;
            BillingManagerBase.OnPreparationPurchase -= TestStore.Buy;
            BillingManagerBase.OnPreparationProductsRestore -= TestStore.Restore;
        }

        void OnAds(bool on) { heard.Add("ads " + on); }
        /// <summary>
        /// The purchased flag is read while success is being announced, so "True" in the expected
        /// list shows the product is saved before listeners hear of it.
        /// </summary>
        void OnSucceded(ProductProperties product) { heard.Add("bought " + product.product + " " + BillingManagerBase.IsProductPurchased(product.product)); }
        void OnCanceled(ProductProperties product) { heard.Add("canceled " + product.product); }
        void OnFailure() { heard.Add("failed"); }
        void OnRestored(bool success) { heard.Add("restored " + success); }

        [Fact]
        public void ProviderPurchaseSavesTheProductTurnsAdsOffThenReportsSuccess()
        {
            // Only the known sku yields an event, and it is reported by product name rather than
            // sku; a cancel leaves the product unbought.
            TestStore.Cancel("sku.unknown");
            TestStore.Cancel("sku.noads");
            Assert.False(BillingManagerBase.IsProductPurchased("noads"));
            BillingManagerBase.OnPreparationPurchase += TestStore.Buy;
            BillingManagerBase.Purchase("noads");

            // Expected order: the earlier cancel, then ads switched off, then success with the
            // product already saved.
            Assert.Equal(new[] { "canceled noads", "ads False", "bought noads True" }, heard);
            Assert.True(BillingManagerBase.IsProductPurchased("noads"));
        }

        [Fact]
        public void NoProviderOrUnknownProductFails()
        {
            // With no provider hook, Purchase reports failure; with a provider, "gold" still fails
            // because it is not in the product list.
            BillingManagerBase.Purchase("noads");
            BillingManagerBase.OnPreparationPurchase += TestStore.Buy;
            BillingManagerBase.Purchase("gold");

            Assert.Equal(new[] { "failed", "failed" }, heard);
            Assert.False(BillingManagerBase.IsProductPurchased("noads"));
        }

        [Fact]
        public void RestoreReachesTheProviderAndItsResultTheListeners()
        {
            // Unlike Purchase, a restore without a provider hook raises no event at all.
            BillingManagerBase.RestoreProducts();
            Assert.Empty(heard);

            BillingManagerBase.OnPreparationProductsRestore += TestStore.Restore;
            BillingManagerBase.RestoreProducts();
            Assert.Equal(new[] { "restored True" }, heard);
        }

        [Fact]
        public void DeveloperBuildBuysFreeWithoutProvider()
        {
            // With the debug-build flag set, Purchase marks the product bought even though no
            // provider hook is attached.
            Debug.isDebugBuild = true;
            BillingManagerBase.Purchase("noads");

            Assert.True(BillingManagerBase.IsProductPurchased("noads"));
        }
    }

    public class UtilsTests : EngineTest
    {
        [Fact]
        public void UidStaysTheSameAlsoInTheNextRun()
        {
            var uid = Utils.GetUID();
            Assert.Equal(uid, Utils.GetUID());

            // NextRun's GetUID is reached by reflection; an equal value shows the UID is kept
            // across runs.
            Frames(1);
            Assert.Equal(uid, NextRun().GetType("OBTAVEL.Utils").GetMethod("GetUID").Invoke(null, null));
        }

        [Fact]
        public void TimePassedComparesWithTheSavedMomentOrGivesTheDefault()
        {
            Utils.SetCurrentTimeToPref("shown");
            // A moment saved just now has not passed 1 but has passed -1.
            Assert.False(Utils.HasTimePassed("shown", 1));
            Assert.True(Utils.HasTimePassed("shown", -1));

            // An unsaved key returns the given default (false here), while a saved value that is
            // not a valid time counts as passed.
            Assert.False(Utils.HasTimePassed("never", 1, false));
            PlayerPrefs.SetString("broken", "yesterday");
            Assert.True(Utils.HasTimePassed("broken", 1));
        }

        [Fact]
        public void OnCompleteRunsWhenTheSceneIsLoadedOrAtOnceWhenDone()
        {
            int calls = 0;
            var operation = SceneLoaderBase.LoadScene("Next");
            // The callback waits for the load to finish; one added after completion runs
            // immediately.
            operation.OnComplete(op => calls++);
            Assert.Equal(0, calls);

            Frames(1);
            Assert.Equal(1, calls);
            operation.OnComplete(op => calls++);
            Assert.Equal(2, calls);
        }

        [Fact]
        public void LogExceptionLogsPrefixAndMessageAsOne()
        {
            // The logged text joins "CatchedException: ", the prefix and the exception message
            // into one entry.
            new InvalidOperationException("inner message").LogException("Prefix: ");

            Assert.Contains("CatchedException: Prefix: inner message", log.ToString());
        }

        [Fact]
        public void FadeRunsOnUnscaledTimeAndHidesTheObject()
        {
            var group = new GameObject("panel").AddComponent<CanvasGroup>();
            bool done = false;
            // With the time scale at zero, a fade on scaled time would never move, so the partial
            // alpha after three frames shows it advances on unscaled time.
            Time.timeScale = 0f;
            StandIn.RunFrame(0.1f);
            CoroutineHandler.Start(group.FadeAction(0f, 0.5f, () => done = true));

            Frames(3);
            Assert.Equal(0.2f, group.alpha, 3);
            Assert.True(group.gameObject.activeSelf);
            // By the sixth frame the fade has reached zero, deactivated the object and invoked the
            // callback.
            Frames(3);
            Assert.Equal(0f, group.alpha);
            Assert.False(group.gameObject.activeSelf);
            Assert.True(done);
        }

        [Fact]
        public void TextureRoundTripsThroughPng()
        {
            // Encoding a 3x2 texture and decoding it keeps the size, and the decoded texture uses
            // trilinear filtering.
            var texture = Utils.CreateTexture2D(Utils.EncodeTexture(new Texture2D(3, 2, TextureFormat.RGBA32, false)));

            Assert.Equal(3, texture.width);
            Assert.Equal(2, texture.height);
            Assert.Equal(FilterMode.Trilinear, texture.filterMode);
        }

        [Fact]
        public void CollectionHelpers()
        {
            var list = new List<int> { 1, 2, 3, 4, 5 };
            // Shuffle returns a new list by default and leaves the source order alone; sorting the
            // copy proves it has the same elements, while Shuffle(false) returns the same
            // instance.
            var shuffled = list.Shuffle();
            Assert.NotSame(list, shuffled);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, list);
            shuffled.Sort();
            Assert.Equal(list, shuffled);
            Assert.Same(list, list.Shuffle(false));

            var array = new[] { "a", "b" };
            Assert.Equal(array, array.CopyArray());
            Assert.NotSame(array, array.CopyArray());
            Assert.Equal(2, array.Shuffle().Length);

            // "android" matches Android, so the match ignores case; "ios" names no member and
            // falls back to the default.
            Assert.Equal(RuntimePlatform.Android, "android".ToEnum(RuntimePlatform.LinuxPlayer));
            Assert.Equal(RuntimePlatform.LinuxPlayer, "ios".ToEnum(RuntimePlatform.LinuxPlayer));
            Assert.Equal("Length = 2\n0:\ta\n1:\tb\n", array.ConvertToString());
            Assert.Equal("count = 1\nk : 1\n", new Dictionary<string, int> { { "k", 1 } }.ConvertToString());
        }
    }

    public class DeviceTests : EngineTest
    {
        [Fact]
        public void HotkeyCapturesEachFittingResolutionOnceAndTheSecondKeyTheScreenAsItIs()
        {
            // Earlier files are deleted so the assertions only see this test's captures.
            foreach (var old in Directory.GetFiles(Application.persistentDataPath, "Sccreenshot_*"))
                File.Delete(old);
            OBTAVELSettings.settings.locking_capture_aspects = true;
            var shutter = new List<bool>();
            var taker = new ScreenShootTaker();
            taker.OnScreenShutter += shutter.Add;
            taker.InitKeys(KeyCode.F11);

            // Two presses one frame apart, then ten frames for the capture to finish: the files
            // hold 1280x720 and 2208x1242 but no 2732 size, shutter fires true then false, and the
            // screen width returns to 1920.
            StandIn.PressKey(KeyCode.F12);
            Frames(1);
            StandIn.PressKey(KeyCode.F12);
            Frames(10);

            var files = string.Join(" ", Directory.GetFiles(Application.persistentDataPath, "Sccreenshot_*"));
            Assert.Contains("(1280x720).png", files);
            Assert.Contains("(2208x1242).png", files);
            Assert.DoesNotContain("2732", files);
            Assert.Equal(new[] { true, false }, shutter);
            Assert.Equal(1920, Screen.width);

            // The key given to InitKeys captures at the current 1920x1080 within one frame.
            StandIn.PressKey(KeyCode.F11);
            Frames(1);
            Assert.Contains("(1920x1080).png", string.Join(" ", Directory.GetFiles(Application.persistentDataPath, "Sccreenshot_*")));
        }

        [Fact]
        public void VibrationReachesTheDeviceOnlyWhenEnabledAndASavedOffHoldsInTheNextRun()
        {
            Application.platform = RuntimePlatform.Android;
            Vibration.SetEnabled(true);
            Vibration.Vibrate(100);
            Assert.Contains("com.psvplugins.nativevibration.Vibration.Vibrate(100)", log.ToString());

            // The true second argument saves the disabled state, which NextRun's IsEnabled then
            // reads back as false.
            Vibration.SetEnabled(false, true);
            Vibration.Vibrate(200);
            Assert.DoesNotContain("Vibrate(200)", log.ToString());

            Frames(1);
            Assert.False((bool)NextRun().GetType("OBTAVEL.Vibration").GetMethod("IsEnabled").Invoke(null, null));
        }
    }
}
