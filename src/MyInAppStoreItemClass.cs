/*
 * Store button that names a product by IndependentId. Start logs an error when MyInAppStoreClass
 * has no product under that key, and BuyButton hands this item to the store's BuyInApp. Both do
 * nothing when there is no store instance.
 */
using UnityEngine;

public class MyInAppStoreItemClass : MonoBehaviour
{
    [Header("ПРАВИЛЬНО УКАЗАТЬ id ТОВАРА !!!!")]
    public string IndependentId;

    void Awake()
    {
    }

    void OnEnable()
    {
    }

    void Start()
    {
        if (MyInAppStoreClass.Instance != null)
        {
            if (!MyInAppStoreClass.Instance.MyInAppProducts.ContainsKey(IndependentId))
            {
                Debug.LogError("=== MyInAppStoreItemClass === Start === no IndependentId=" + IndependentId + ";");
            }
        }
    }

    void OnDisable()
    {
    }

    public void BuyButton()
    {
        if (MyInAppStoreClass.Instance != null)
        {
            MyInAppStoreClass.Instance.BuyInApp(this);
        }
    }
}
