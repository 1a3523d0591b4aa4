public static class CurrencyHelper
{
    // CURRENCY_COIN for one coin, CURRENCY_COIN_PLURAL for any other amount.
    public static string GetLanguageKey(Currency currency, int amount)
    {
        string key = "CURRENCY_" + currency.ToString().ToUpperInvariant();
        return amount == 1 ? key : key + "_PLURAL";
    }
}
