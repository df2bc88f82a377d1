using UnityEngine.Purchasing;

/// <summary>
/// A store product as the game sells it; product is the store's own, once the store is ready.
/// </summary>
public class BillingProduct
{
    public string title;
    public string sku;
    public string googleId;
    public string appleId;
    public float discount;
    public int gems;
    public Product product;
}
