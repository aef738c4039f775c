/*
 * Routes in-app purchases through static events. Callers ask to buy or restore by product name,
 * and a subscribed provider does the store work. The provider then reports back through the
 * protected PurchaseSucceded, PurchaseCanceled, PurchaseFailed and ResultProductsRestore methods.
 * Products are looked up in the settings' products_SKU array by name or by SKU, and
 * ProductProperties.empty is the not-found result. A successful purchase is stored in PlayerPrefs
 * under a per-product key, which IsProductPurchased reads back.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace OBTAVEL.IAP
{
    public delegate void PurchaseCallback(ProductProperties product);

    /// <summary>
    /// Класс с абстрактной реализацией покупок. Здесь не определен функциональность платежек.
    /// </summary>
    public abstract class BillingManagerBase
    {
        public static event Action OnPurchaseFailure;
        public static event Action<bool> OnResultProductsRestore;

        
        /// <summary>
        /// Read from the shared settings object on each access, so lookups see whatever array the
        /// settings hold at that moment.
        /// </summary>
        public static ProductProperties[] Products_SKU
        {
            get { return OBTAVELSettings.settings.products_SKU; }
        }

        #region Events
        /// <summary>
        /// событие, которое подготавливает экземпляр для совершения покупки
        /// </summary>
        public static event PurchaseCallback OnPreparationPurchase;

        /// <summary>
        /// Event fired when the result of a successful purchase
        /// meaning buyRequest will have completed; 
        /// contains the purchase productID which can be used to identify which purchase completed.
        /// </summary>
        public static event PurchaseCallback OnPurchaseSucceded;
        public static event PurchaseCallback OnPurchaseCanceled;

        public static event Action OnPreparationProductsRestore;
        public static event Action<bool> OnToggleADS;


        #endregion


        #region API

        /// <summary>
        /// Linear search by product name, where the first match wins if names repeat. A miss logs
        /// an error and returns the sentinel whose product is empty_product_name, which callers
        /// compare against.
        /// </summary>
        public static ProductProperties GetPropertyByName(string product_name)
        {
            foreach (var product in Products_SKU)
            {
                if (product.product == product_name)
                    return product;
            }
            DebugLog("Purchase " + product_name + " failed - no identifier found", true);
            return ProductProperties.empty;
        }

        /// <summary>
        /// Same linear search, keyed by SKU with string equality. A miss returns the same sentinel.
        /// </summary>
        public static ProductProperties GetPropertyBySku(string sku_alias)
        {
            foreach (var product in Products_SKU)
            {
                if (product.sku.Equals(sku_alias))
                    return product;
            }
            DebugLog("Purchase " + sku_alias + " failed - no identifier found", true);
            return ProductProperties.empty;
        }

        /// <summary>
        /// Has three outcomes. Debug builds report success directly, a known product is handed to
        /// the OnPreparationPurchase subscribers, and an unknown name or no subscriber ends in
        /// PurchaseFailed.
        /// </summary>
        public static void Purchase(string product_name)
        {
            DebugLog("Trying to purchase " + product_name, false);
            ProductProperties product = GetPropertyByName(product_name);
            // The debug shortcut runs before the empty-product check, so in debug builds even an
            // unknown name reaches PurchaseSucceded, with an empty SKU.
            if (IsAllowFreePurchase())
            {
                PurchaseSucceded(product.sku);
                DebugLog("Purchase Succeed free only for Developer Build.", false);
            }
            else if (!string.IsNullOrEmpty(product.product) && product.product != ProductProperties.empty_product_name)
            {
                if (OnPreparationPurchase != null)
                {
                    DebugLog("Purchase " + product, false);
                    OnPreparationPurchase(product);
                }
                else
                {
                    DebugLog(product_name + " purchase failed because there are no purchasing providers.", true);
                    PurchaseFailed();
                }
            }
            else
            {
                DebugLog("Attempt to buy an empty product.", true);
                PurchaseFailed();
            }
        }

        /// <summary>
        /// Does nothing when no provider has subscribed. The outcome arrives later through
        /// ResultProductsRestore.
        /// </summary>
        public static void RestoreProducts()
        {
            if (OnPreparationProductsRestore != null)
            {
                OnPreparationProductsRestore();
            }
        }

        /// <summary>
        /// A product counts as bought only when its pref holds exactly 1, and a missing key reads
        /// as 0.
        /// </summary>
        public static bool IsProductPurchased(string product_name)
        {
            var key = GetProductPref(product_name);
            var res = PlayerPrefs.GetInt(key, 0) == 1;
            DebugLog("IsProductPurchased: " + key + " - " + res, false);
            return res;
        }

        #endregion

        #region protected

        /// <summary>
        /// True in any Unity development build, which is what lets Purchase bypass the store.
        /// </summary>
        protected static bool IsAllowFreePurchase()
        {
            if (Debug.isDebugBuild)
            {
                return true;
            }

            return false;
        }

        #region api from extended provider's class

        /// <summary>
        /// A provider calls this after the store confirms a purchase. An unknown SKU is ignored.
        /// Otherwise the state is saved before any event fires, so OnPurchaseSucceded handlers
        /// already see IsProductPurchased return true. Products flagged ads_related also raise
        /// OnToggleADS(false).
        /// </summary>
        protected static void PurchaseSucceded(string sku)
        {
            DebugLog("purchaseSuccededEvent: '" + sku + "'", false);

            ProductProperties product = GetPropertyBySku(sku);

            if (product.product == ProductProperties.empty_product_name) 
                return;

            SavePurchaseState(product.product, true);
            if (product.ads_related && OnToggleADS != null) 
                OnToggleADS(false);
            if (OnPurchaseSucceded != null) 
                OnPurchaseSucceded(product);
        }

        /// <summary>
        /// Like PurchaseSucceded, it drops unknown SKUs, but it saves no state.
        /// </summary>
        protected static void PurchaseCanceled(string sku)
        {
            DebugLog("purchaseCanceledEvent: '" + sku + "'", false);

            ProductProperties product = GetPropertyBySku(sku);

            if (product.product == ProductProperties.empty_product_name) 
                return;

            if (OnPurchaseCanceled != null) 
                OnPurchaseCanceled(product);
        }

        protected static void PurchaseFailed()
        {
            if (OnPurchaseFailure != null) OnPurchaseFailure();
        }

        /// <summary>
        /// Writes 1 or 0 under the product's key and hands saving to NextFrameCall.SavePrefs.
        /// </summary>
        protected static void SavePurchaseState(string product_name, bool purchased)
        {
            DebugLog("SavePurchaseState: " + product_name + " - " + purchased, false);
            PlayerPrefs.SetInt(GetProductPref(product_name), (purchased ? 1 : 0));
            NextFrameCall.SavePrefs();
        }

        /// <summary>
        /// For product "no_ads" the key is "BillingManager:Product:no_ads". Saving and reading
        /// build the same string, so changing it leaves previously stored purchases unread.
        /// </summary>
        protected static string GetProductPref(string product_name)
        {
            return "BillingManager:Product:" + product_name;
        }

        protected static void ResultProductsRestore(bool success)
        {
            DebugLog("RestorePurchases continuing: " + success + ". If no further messages, no purchases available to restore.", false);
            if (OnResultProductsRestore != null) OnResultProductsRestore(success);
        }
        #endregion

        /// <summary>
        /// Errors are always logged; other messages are logged only when billing_manager_debug is
        /// on in the settings.
        /// </summary>
        protected static void DebugLog(string s, bool error = false)
        {
            string text = "BillingManager: " + s;
            if (error) Debug.LogError(text);
            else if (OBTAVELSettings.settings.billing_manager_debug) Debug.Log(text); 
        }

        #endregion
    }

    /// <summary>
    /// Equality and hashing use only the product name, so two entries with the same name but
    /// different SKUs compare equal.
    /// </summary>
    [Serializable]
    public struct ProductProperties
    {
        public const string admob_product_name = "SKU_ADMOB";
        public const string empty_product_name = "Empty";

        #region obsolete vars
        /// <summary>
        /// FormerlySerializedAs makes Unity load data serialized under the name "product" into this
        /// private int field.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("product")]
        private int productObsolete;
        #endregion

        public string product;
        public string sku;

        public ProductType type;
        public bool ads_related;

        public ProductProperties(string name, string sku, ProductType type, bool ads_related)
        {
            product = name;
            this.sku = sku;
            this.type = type;
            productObsolete = -10;
            this.ads_related = ads_related;
        }

        /// <summary>
        /// Built fresh on each access, with name empty_product_name and an empty SKU.
        /// </summary>
        public static ProductProperties empty
        {
            get { return new ProductProperties(empty_product_name, string.Empty, ProductType.NonConsumable, false); }
        }

        public override string ToString()
        {
            return product + " - " + sku + " [" + type + "]";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ProductProperties))
                return false;
            var _obj = (ProductProperties)obj;
            return product == _obj.product;
        }

        public override int GetHashCode()
        {
            return product.GetHashCode();
        }
    }
}
