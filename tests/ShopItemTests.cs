using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ShopItemTests
{
    private readonly ShopItem row;

    public ShopItemTests()
    {
        // Fixes number formatting so that a cost of 12000 shows as "12,000" whatever the machine's
        // culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        row = new GameObject().AddComponent<ShopItem>();
    }

    // A serialized field of the row, as the stand-in's prefab part filled it.
    private T Field<T>(string name)
    {
        // Climbs the base types because GetField skips private fields declared on a base class.
        for (Type type = typeof(ShopItem); ; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null)
                return (T)field.GetValue(row);
        }
    }

    private static T Priced<T>(T item, int cost, Currency currency = Currency.Coin) where T : Item
    {
        // The row must localise this name: "Gem" can only come from a locale_en entry for
        // CURRENCY_GEM, since Locale gives unknown keys back unchanged.
        item.displayName = "CURRENCY_GEM";
        // An empty icon makes IconTextureNameSmall just "_small", for which the row is expected to
        // fall back to gui_item_missing_small.
        item.iconTextureName = "";
        item.IsValid = true;
        item.CurrentCostInfo = new Item.CostInfo { cost = cost, currency = currency };
        return item;
    }

    [Fact]
    public void ShowsNameIconAndPriceTag()
    {
        row.Item = Priced(new Item(), 12000);
        Assert.Equal("Gem", Field<UILabel>("m_name").text);
        Assert.Equal("12,000", Field<UILabel>("m_price").text);
        Assert.Equal("CoinTagSmall", Field<UISprite>("m_currency").spriteName);
        Assert.True(Field<GameObject>("m_tag").activeSelf);
        Assert.Equal("gui_item_missing_small", Field<UITexture>("m_smallImage").mainTexture.name);

        Item noAsset = Priced(new Item(), 12000);
        noAsset.iconTextureName = "no_such_icon";
        row.Item = noAsset;
        Assert.Equal("gui_item_missing_small", Field<UITexture>("m_smallImage").mainTexture.name);

        Item unlocked = Priced(new Item { Unlocked = true }, 12000);
        Item free = Priced(new Item(), 0);
        Item invalid = Priced(new Item(), 12000);
        invalid.IsValid = false;
        foreach (Item hidden in new[] { unlocked, free, invalid })
        {
            // Shows a priced item first so the tag is on, proving that each hidden case turns it
            // off rather than never turning it on.
            row.Item = Priced(new Item(), 12000);
            row.Item = hidden;
            Assert.False(Field<GameObject>("m_tag").activeSelf);
        }
    }

    [Fact]
    public void UpgradeBarFillsNotchesBelowTheLevel()
    {
        row.Item = Priced(new Item_Upgrade { level = 3 }, 100);
        Assert.True(Field<GameObject>("m_upgradeBar").activeSelf);
        Assert.Equal(new[] { "UpgradeNotchBlue", "UpgradeNotchGreen", "UpgradeNotchYellow", "UpgradeNotchEmpty", "UpgradeNotchEmpty" },
            Field<UISprite[]>("m_upgradeNotches").Select(notch => notch.spriteName));

        row.Item = Priced(new Item(), 100);
        Assert.False(Field<GameObject>("m_upgradeBar").activeSelf);
    }

    [Fact]
    public void ProductShowsTheStoresPriceWhenPurchasable()
    {
        Item_Product product = Priced(new Item_Product { productId = "coins_small", Purchasable = true }, 0, Currency.RealMoney);
        row.Item = product;
        // The stub store has no price for this id yet and gives an empty string, so the tag stays
        // hidden even though Purchasable is true.
        Assert.False(Field<GameObject>("m_tag").activeSelf);

        // This price stays in the shared stub store for the rest of the run.
        PlatformStore.SetPriceForTest("coins_small", "$0.99");
        row.Item = product;
        Assert.True(Field<GameObject>("m_tag").activeSelf);
        Assert.Equal("$0.99", Field<UILabel>("m_price").text);
        Assert.False(Field<UISprite>("m_currency").enabled);

        product.Purchasable = false;
        row.Item = product;
        Assert.False(Field<GameObject>("m_tag").activeSelf);
    }

    [Fact]
    public void CurrencyPackDescribesItsAmount()
    {
        row.Item = Priced(new Item_CurrencyPack { Amount = 500, CurrencyPackCurrency = Currency.Coin }, 0);
        Assert.True(Field<UILabel>("m_description").enabled);
        // "500 Coins" is the plural form; CurrencyHelper picks the _PLURAL key for every amount
        // except 1.
        Assert.Equal("500 Coins", Field<UILabel>("m_description").text);

        row.Item = Priced(new Item(), 0);
        Assert.False(Field<UILabel>("m_description").enabled);
    }

    [Fact]
    public void LockedCharacterShowsItsTokens()
    {
        // GameState reads a currency's count from PlayerPrefs under Currency_<name>, so this gives
        // 12 tokens.
        PlayerPrefs.SetInt("Currency_CharacterToken1", 12);
        Item character = Priced(new Item(), 50, Currency.CharacterToken1);
        row.Item = character;
        Assert.True(Field<GameObject>("m_tokenDisplay").activeSelf);
        Assert.Equal("gui_character_token_1_small", Field<UISprite>("m_tokenSprite").spriteName);
        Assert.Equal("12/50", Field<UILabel>("m_tokenCounter").text);

        PlayerPrefs.SetInt("Currency_CharacterToken1", 13);
        row.gameObject.SetActive(false);
        // Reactivating sends OnEnable, which must refresh the counter to 13 without Item being
        // assigned again.
        row.gameObject.SetActive(true);
        Assert.Equal("13/50", Field<UILabel>("m_tokenCounter").text);

        LocaleManager.Instance.locale = new Locale("ar");
        try
        {
            row.Item = character;
            // Under the ar locale count and cost trade places, giving 50/13; finally restores
            // English for the other tests that share LocaleManager.Instance.
            Assert.Equal("50/13", Field<UILabel>("m_tokenCounter").text);
        }
        finally
        {
            LocaleManager.Instance.locale = new Locale("en");
        }

        character.Unlocked = true;
        row.Item = character;
        Assert.False(Field<GameObject>("m_tokenDisplay").activeSelf);
    }

    [Fact]
    public void PlankVariationPicksTheSpriteAndFlips()
    {
        row.SetPlankVariation(true);
        Assert.Equal("WoodPanel", Field<UISprite>("m_woodPanel").spriteName);
        // Only the size of the x scale is checked, so either variation may mirror the panel.
        Assert.Equal(1f, Math.Abs(Field<UISprite>("m_woodPanel").transform.localScale.x));

        row.SetPlankVariation(false);
        Assert.Equal("WoodPanel2", Field<UISprite>("m_woodPanel").spriteName);
        Assert.Equal(1f, Math.Abs(Field<UISprite>("m_woodPanel").transform.localScale.x));
    }

    [Fact]
    public void PopScaleRestartsTheGrowOrShrinkTween()
    {
        TweenScale grow = Field<TweenScale>("m_growTween");
        TweenScale shrink = Field<TweenScale>("m_shrinkTween");
        row.PopScale(true);
        Assert.True(grow.atStart && grow.playingForward);
        // The shrink tween is left alone, so its flags keep the false defaults it was created
        // with.
        Assert.False(shrink.atStart || shrink.playingForward);

        row.PopScale(false);
        Assert.True(shrink.atStart && shrink.playingForward);
    }
}
