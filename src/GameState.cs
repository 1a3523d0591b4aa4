using UnityEngine;

public static class GameState
{
    // The player's count of each currency, under Currency_<name> in PlayerPrefs.
    public static int GetCurrencyCount(Currency currency)
    {
        return PlayerPrefs.GetInt("Currency_" + currency);
    }
}
