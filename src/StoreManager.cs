public class StoreManager
{
    public static readonly StoreManager Instance = new StoreManager();

    // The price as the platform store formats it, or an empty string while it has none.
    public string GetProductFormattedCost(Item_Product product)
    {
        return PlatformStore.GetFormattedPrice(product.productId);
    }
}
