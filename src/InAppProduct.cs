/*
 * Serializable record of one store product: its ids, product type, count and display price. The
 * constructor uses the Google id for both store ids and starts the price text as "--".
 */
using UnityEngine;
using UnityEngine.Purchasing;

[System.Serializable]
public class InAppProduct
{
    [HideInInspector]
    public string GoogleInAppId;

    [HideInInspector]
    public string AmazonInAppId;

    [HideInInspector]
    public ProductType Type;

    [HideInInspector]
    public int Count;

    [HideInInspector]
    public string PriceString;

    public InAppProduct(ProductType type, string googleInAppId, int count)
    {
        GoogleInAppId = googleInAppId;
        AmazonInAppId = googleInAppId;
        Type = type;
        Count = count;
        PriceString = "--";
    }
}
