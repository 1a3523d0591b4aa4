// Does Unity's part for the scripts in src/ (creating components, sending messages, running
// frames) and prints what they show.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// Program.cs reaches this line with no overview above it, so its first comment is on the loop
/// below.
/// </summary>
public static class Program
{
    private static void RunFrames()
    {
        // Stops after the first frame that leaves no coroutine running, or after 500 frames of
        // about 10 ms each, so a sync that never finishes still lets Main go on after roughly five
        // seconds.
        for (int frame = 0; frame < 500 && MonoBehaviour.RunFrame() > 0; frame++)
            Thread.Sleep(10);
    }

    private static void PrintTimes()
    {
        // The round-trip "O" format keeps full precision, so the device clock and NTP's two times
        // can be compared to below a second.
        Console.WriteLine("device {0:O}  NTP.UTCNow {1:O}  NTP.UTCLastSync {2:O}", DateTime.UtcNow, NTP.UTCNow, NTP.UTCLastSync);
    }

    private static object Field(ShopItem row, string name)
    {
        // GetField does not return private fields that a base class declares, so the loop climbs
        // from ShopItem through its base types until one of them declares the name.
        for (Type type = typeof(ShopItem); ; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            if (field != null)
                return field.GetValue(row);
        }
    }

    private static string Shown(bool shown, string what)
    {
        return shown ? what : "hidden";
    }

    private static void Show(ShopItem row, Item item)
    {
        item.IsValid = true;
        // Assigning Item is what refills the row's widgets, so the fields read below show this
        // item; the same row serves every call, and each call overwrites what the last one set.
        row.Item = item;
        List<string> notches = new List<string>();
        foreach (UISprite notch in (UISprite[])Field(row, "m_upgradeNotches"))
            notches.Add(notch.spriteName);
        UISprite currency = (UISprite)Field(row, "m_currency");
        UILabel description = (UILabel)Field(row, "m_description");
        Console.WriteLine("{0}: name \"{1}\", price \"{2}\", tag {3}, currency {4}, notches {5}, description {6}, tokens {7}",
            item.GetType().Name, ((UILabel)Field(row, "m_name")).text, ((UILabel)Field(row, "m_price")).text,
            Shown(((GameObject)Field(row, "m_tag")).activeSelf, "shown"),
            Shown(currency.enabled, currency.spriteName),
            Shown(((GameObject)Field(row, "m_upgradeBar")).activeSelf, string.Join(" ", notches)),
            Shown(description.enabled, "\"" + description.text + "\""),
            Shown(((GameObject)Field(row, "m_tokenDisplay")).activeSelf, "\"" + ((UILabel)Field(row, "m_tokenCounter")).text + "\""));
    }

    private static Item.CostInfo Cost(int cost, Currency currency)
    {
        return new Item.CostInfo { cost = cost, currency = currency };
    }

    public static void Main()
    {
        GameObject ntp = new GameObject();
        ntp.AddComponent<NTP>();
        RunFrames();
        PrintTimes();
        // A pause message with false is a resume, which the tests show starts another sync; the
        // second print shows its result.
        ntp.SendMessage("OnApplicationPause", false);
        RunFrames();
        PrintTimes();

        // The last item costs 50 CharacterToken1, so with 12 of them stored the row has a token
        // count to show, "12/50" in ShopItemTests.
        PlayerPrefs.SetInt("Currency_CharacterToken1", 12);
        ShopItem row = new GameObject().AddComponent<ShopItem>();
        Show(row, new Item { displayName = "ITEM_MAGNET", iconTextureName = "magnet", CurrentCostInfo = Cost(12000, Currency.Coin) });
        Show(row, new Item_Upgrade { displayName = "ITEM_MAGNET_UPGRADE", level = 3, CurrentCostInfo = Cost(2500, Currency.Coin) });
        Show(row, new Item_Product { displayName = "ITEM_COIN_DOUBLER", productId = "coin_doubler", Purchasable = true, CurrentCostInfo = Cost(0, Currency.RealMoney) });
        Show(row, new Item_CurrencyPack { displayName = "ITEM_GEM_PACK", Amount = 500, CurrencyPackCurrency = Currency.Gem, CurrentCostInfo = Cost(50000, Currency.Coin) });
        Show(row, new Item { displayName = "ITEM_CHARACTER", CurrentCostInfo = Cost(50, Currency.CharacterToken1) });

        List<LeaderboardScore> scores = new List<LeaderboardScore>
        {
            new LeaderboardScore { name = "ann", score = 120 },
            new LeaderboardScore { name = "bob", score = 300 },
            new LeaderboardScore { name = "cat", score = 120 },
        };
        // Higher scores come first and equal scores in reverse name order, so this prints 300 bob,
        // then 120 cat, then 120 ann.
        scores.Sort();
        foreach (LeaderboardScore score in scores)
            Console.WriteLine("{0} {1}", score.score, score.name);
    }
}
