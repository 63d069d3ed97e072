/*
 * Sells the products in a dictionary through Unity IAP, with this component as the store listener.
 * Awake fills the dictionary. Start registers each product's GoogleInAppId and starts
 * initialisation. OnInitialized hands back the controller that BuyInApp needs, and until then
 * BuyInApp logs an error and buys nothing. A purchase of the no-ads product reaches
 * ProcessPurchase, which passes it on to the ads and window singletons when they exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The in-app store: the products on sale, keyed by the IndependentId of their store buttons
/// (MyInAppStoreItemClass), bought through Unity IAP. Buying the no-ads product turns ads off.
/// </summary>
public class MyInAppStoreClass : MonoBehaviour, IStoreListener
{
    public static MyInAppStoreClass Instance;

    /// <summary>
    /// Keyed by the store button's IndependentId; each product's GoogleInAppId is the id the store
    /// itself knows it by.
    /// </summary>
    public Dictionary<string, InAppProduct> MyInAppProducts;

    private readonly string _keyNoAds = "noads";

    /// <summary>
    /// Null until OnInitialized runs, and it stays null after OnInitializeFailed, so BuyInApp keeps
    /// refusing.
    /// </summary>
    private IStoreController _storeController;

    void Awake()
    {
        Instance = this;

        // Filled here, before any Start, so the store buttons find their ids in their own Start.
        MyInAppProducts = new Dictionary<string, InAppProduct>
        {
            { _keyNoAds, new InAppProduct(ProductType.NonConsumable, "noads", 1) }
        };
    }

    void Start()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (InAppProduct product in MyInAppProducts.Values)
        {
            builder.AddProduct(product.GoogleInAppId, product.Type);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyInApp(MyInAppStoreItemClass item)
    {
        InAppProduct product;
        // An IndependentId that is not a key here is logged, and nothing is bought.
        if (!MyInAppProducts.TryGetValue(item.IndependentId, out product))
        {
            Debug.LogError("=== MyInAppStoreClass === BuyInApp === no IndependentId=" + item.IndependentId + ";");
            return;
        }

        if (_storeController == null)
        {
            Debug.LogError("=== MyInAppStoreClass === BuyInApp === store not initialized;");
            return;
        }

        _storeController.InitiatePurchase(product.GoogleInAppId);
    }

    #region IStoreListener

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("=== MyInAppStoreClass === OnInitializeFailed === " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Any other product id falls through with no effect here and is still reported complete.
        if (e.purchasedProduct.definition.id == MyInAppProducts[_keyNoAds].GoogleInAppId)
        {
            if (Selmezo.App.MyAds.Instance != null)
            {
                Selmezo.App.MyAds.Instance.TurnOffAdsInApp();
            }

            if (GodScript.Instance != null)
            {
                GodScript.Instance.UpdateNoAdsButton();
            }
        }

        // Complete tells Unity IAP the purchase is handled, whatever the product was.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        string id = product != null ? product.definition.id : "?";
        Debug.Log("=== MyInAppStoreClass === OnPurchaseFailed === " + id + ": " + reason);
    }

    #endregion
}
