// Stand-in for the platform store, a billing service: it knows no price (an empty string) until
// a test's own call sets one, and nothing is ever bought through it.
using System.Collections.Generic;

public static class PlatformStore
{
    private static Dictionary<string, string> prices = new Dictionary<string, string>();

    public static string GetFormattedPrice(string productId)
    {
        string price;
        return prices.TryGetValue(productId, out price) ? price : "";
    }

    public static void SetPriceForTest(string productId, string formattedPrice)
    {
        prices[productId] = formattedPrice;
    }
}
