/// <summary>
/// Currency and the items a shop row shows: a base Item with name, icon, price and lock state, and
/// subclasses adding an upgrade level, a store product id, or a pack's amount and currency.
/// IconTextureNameSmall appends "_small" to the icon name.
/// </summary>
public enum Currency
{
    Coin,
    Gem,
    CharacterToken0,
    CharacterToken1,
    CharacterToken2,
    CharacterToken3,
    RealMoney
}

public class Item
{
    public struct CostInfo
    {
        public int cost;
        public Currency currency;
    }

    public string displayName;
    public string iconTextureName;

    public bool IsValid { get; set; }

    public bool Unlocked { get; set; }

    public CostInfo CurrentCostInfo { get; set; }

    public string IconTextureNameSmall
    {
        get
        {
            return iconTextureName + "_small";
        }
    }
}

public class Item_Upgrade : Item
{
    public int level;

    public int GetLevel()
    {
        return level;
    }
}

public class Item_Product : Item
{
    public string productId;

    public bool Purchasable { get; set; }
}

public class Item_CurrencyPack : Item
{
    public int Amount { get; set; }

    public Currency CurrencyPackCurrency { get; set; }
}

public class ItemSet
{
}
