/*
 * Shows one shop entry and refreshes it from whatever Item is assigned: the setter fills the
 * upgrade notches, swaps the icon texture, sets the localised name, decides whether a price tag
 * shows, refreshes the token counter and writes a currency-pack description. UpdateTokens runs
 * both from that setter and from OnEnable, so the token counter tracks GameState whenever the
 * entry is shown again. CurrencyToSpriteName supplies the sprite for both the price tag and the
 * token icon. SetPlankVariation and PopScale only change the look of the entry, and ItemSet,
 * SetIndex and ShopMenu just hold context handed in by the caller.
 */
using UnityEngine;

public class ShopItem : ShopItemSeparator
{
    /// <summary>
    /// Colours repeat every five notches, so notch 7 gives 7 % 5 = 2, which is yellow. A negative
    /// level yields a negative remainder in C# and falls through to the empty notch.
    /// </summary>
    private static string LevelToSpriteName(int level)
    {
        switch (level%5)
        {
            case 0:
                return "UpgradeNotchBlue";
            case 1:
                return "UpgradeNotchGreen";
            case 2:
                return "UpgradeNotchYellow";
            case 3:
                return "UpgradeNotchRed";
            case 4:
                return "UpgradeNotchPurple";
            default:
                return "UpgradeNotchEmpty";
        }
    }

    public Item Item
    {
        get
        {
            return m_item;
        }
        set
        {
            m_item = value;
            if (m_item is Item_Upgrade)
            {
				m_upgradeBar.SetActive(true);
				Item_Upgrade upgrade = m_item as Item_Upgrade;
                // Notches below the upgrade level are filled, each coloured by its own index.
                // Level 3 fills notches 0 to 2 with blue, green and yellow and leaves the rest
                // empty.
                for (int i = 0; i < m_upgradeNotches.Length; i++)
                {
					m_upgradeNotches[i].spriteName = (i<upgrade.GetLevel()) ? LevelToSpriteName(i) : "UpgradeNotchEmpty";
                }
				
            } else {
				m_upgradeBar.SetActive(false);
			}
            // Falls back to the missing-icon texture when the item has no icon name or its load
            // returns null. The old texture is unloaded only once a replacement exists, and the
            // sprite is disabled while the texture is swapped.
            Texture texture = null;
            if (!string.IsNullOrEmpty(m_item.iconTextureName))
            {
                texture = AssetManager.LoadAsset<Texture>(m_item.IconTextureNameSmall);
            }
            if (texture == null)
            {
                texture = AssetManager.LoadAsset<Texture>("gui_item_missing_small");
            }
            if (texture != null)
            {
                m_smallImage.enabled = false;
                AssetManager.UnloadAsset<Texture>(m_smallImage.mainTexture);
                m_smallImage.mainTexture = texture;
                m_smallImage.enabled = true;
            }
            SetName(LocaleManager.Instance.locale.Localise(value.displayName));
            Item_Product product = m_item as Item_Product;
            // The branch order matters: invalid items never show a tag, products take their price
            // from the store, and only locked items with a nonzero cost reach the plain cost
            // display.
            if (!m_item.IsValid)
            {
                m_tag.SetActive(false);
            }
            else if (product != null)
            {
                string productFormattedCost = StoreManager.Instance.GetProductFormattedCost(product);
                // A product shows a tag only when it is purchasable and the store returned a
                // formatted price. Otherwise m_price keeps its old text, but the tag is hidden.
                m_tag.SetActive(product.Purchasable && !string.IsNullOrEmpty(productFormattedCost));
                if (product.Purchasable)
                {
                    m_price.text = productFormattedCost;
                    // The store string already carries its currency formatting, so the currency
                    // icon is hidden.
                    m_currency.enabled = false;
                }
            }
            else if (m_item.Unlocked)
            {
                m_tag.SetActive(false);
            }
            else if (m_item.CurrentCostInfo.cost == 0)
            {
                m_tag.SetActive(false);
            }
            else
            {
                m_tag.SetActive(true);
                Item.CostInfo costInfo = m_item.CurrentCostInfo;
                // "N0" adds group separators with no decimals, so 1500 becomes "1,500" under an
                // English culture.
                m_price.text = costInfo.cost.ToString("N0");
                m_currency.spriteName = CurrencyToSpriteName(costInfo.currency);
                m_currency.enabled = true;
            }
			
			// Update tokens if necessary
			UpdateTokens();
            // The currency noun's key depends on both the currency and the amount, so the wording
            // can change with the count.
            Item_CurrencyPack currencyPack = value as Item_CurrencyPack;
            if (currencyPack != null)
            {
                m_description.enabled = true;
                Locale locale = LocaleManager.Instance.locale;
                m_description.text = string.Format(locale.GetLocalisedString("CURRENCY_FORMAT"),
					currencyPack.Amount.ToString(), 
                    locale.GetLocalisedString(CurrencyHelper.GetLanguageKey(currencyPack.CurrencyPackCurrency, currencyPack.Amount)));
            }
            else
            {
                m_description.enabled = false;
            }
        }
    }
	
	private void OnEnable()
	{
		UpdateTokens();
	}
	
	/// <summary>
	/// Does nothing until an item is assigned, which makes the early OnEnable call harmless.
	/// </summary>
	private void UpdateTokens()
	{
		// Update how many tokens are collected
		if (m_item != null)
		{
			Currency thisItemCurrency = m_item.CurrentCostInfo.currency;
			if (!m_item.Unlocked && (thisItemCurrency == Currency.CharacterToken0 || thisItemCurrency == Currency.CharacterToken1 || thisItemCurrency == Currency.CharacterToken2 || thisItemCurrency == Currency.CharacterToken3))
			{
				// This item is a character that is locked, and requires tokens to unlock it
				
				// Make sure the token display is active
				if (!m_tokenDisplay.activeSelf)
					m_tokenDisplay.SetActive(true);
				
				// Set the token sprite
				m_tokenSprite.spriteName = CurrencyToSpriteName(thisItemCurrency);
				
				// Show how many tokens required (for Arabic is amount required to left of count, since localised labels cannot currently change)
				if (LocaleManager.Instance.locale.LanguageCode == "ar")
				{
					m_tokenCounter.text = m_item.CurrentCostInfo.cost.ToString("N0") + "/" + GameState.GetCurrencyCount(thisItemCurrency).ToString("N0");
				}
				else
				{
					// With 3 tokens held and a cost of 10, this shows "3/10", while the Arabic
					// branch shows "10/3".
					m_tokenCounter.text = GameState.GetCurrencyCount(thisItemCurrency).ToString("N0") + "/" + m_item.CurrentCostInfo.cost.ToString("N0");
				}
			}
			else
			{
				// Hide the token display
				if (m_tokenDisplay.activeSelf)
					m_tokenDisplay.SetActive(false);
			}
		}
	}

    public ItemSet ItemSet
    {
        get
        {
            return m_itemSet;
        }
        set
        {
            m_itemSet = value;
        }
    }

    public int SetIndex
    {
        get
        {
            return m_setIndex;
        }
        set
        {
            m_setIndex = value;
        }
    }

    public ShopMenu ShopMenu
    {
        set
        {
            m_shopMenu = value;
        }
    }

    /// <summary>
    /// Coin and any currency not listed here map to the coin tag, and RealMoney maps to an empty
    /// sprite name.
    /// </summary>
    public static string CurrencyToSpriteName(Currency currency)
    {
        string result;
        switch (currency)
        {
            case Currency.Coin:
            default:
                result = "CoinTagSmall";
                break;
            case Currency.CharacterToken0:
				result = "gui_character_token_0_small";
				break;
			case Currency.CharacterToken1:
				result = "gui_character_token_1_small";
				break;
			case Currency.CharacterToken2:
				result = "gui_character_token_2_small";
				break;
			case Currency.CharacterToken3:
				result = "gui_character_token_3_small";
				break;
			case Currency.Gem:
				result = "GemSmall";
				break;
            case Currency.RealMoney:
                result = string.Empty;
                break;
        }
        return result;
    }

    public void SetPlankVariation(bool even)
    {
        if (even)
        {
            m_woodPanel.spriteName = "WoodPanel";
        }
        else
        {
            m_woodPanel.spriteName = "WoodPanel2";
        }
        // Range(0f, 1f) is tested against 0.5, so about half the planks get a negative x scale,
        // which mirrors the panel horizontally.
        float flip = UnityEngine.Random.Range(0f, 1f) > 0.5f ? 1f : -1f;
        m_woodPanel.transform.localScale = new Vector3(flip, 1f, 1f);
    }

    /// <summary>
    /// True plays the grow tween and false the shrink tween. Each is reset first so that repeated
    /// calls restart from the beginning, and an unassigned tween is skipped.
    /// </summary>
    public void PopScale(bool tf)
    {
        if (tf)
        {
            if (m_growTween)
            {
                m_growTween.Reset();
                m_growTween.PlayForward();
            }
        }
        else if (m_shrinkTween)
        {
            m_shrinkTween.Reset();
            m_shrinkTween.PlayForward();
        }
    }

    protected virtual void OnClick()
	{
	}

    [SerializeField]
    private UILabel m_price;

    [SerializeField]
    private UISprite m_currency;

    [SerializeField]
    private UITexture m_smallImage;

    [UnityEngine.SerializeField]
    private GameObject m_tag;
	
    [SerializeField]
    private GameObject m_upgradeBar;
	
	/// <summary>
	/// The array length sets how many notches the Item setter updates.
	/// </summary>
	[SerializeField]
	private UISprite[] m_upgradeNotches;

    [SerializeField]
    private UISprite m_woodPanel;
	
	/// <summary>
	/// Shown only for locked items that cost character tokens, and toggled only when its active
	/// state actually differs.
	/// </summary>
	[SerializeField]
	private GameObject m_tokenDisplay;
	[SerializeField]
	private UISprite m_tokenSprite;
	[SerializeField]
	private UILabel m_tokenCounter;

    [UnityEngine.SerializeField]
    private TweenScale m_growTween;
    
	[UnityEngine.SerializeField]
    private TweenScale m_shrinkTween;

    [SerializeField]
    private UILabel m_description;

    /// <summary>
    /// Stays null until the Item setter runs.
    /// </summary>
    private Item m_item;

    private ItemSet m_itemSet;

    private int m_setIndex;

    /// <summary>
    /// Only ever assigned here and protected, so it is left for subclasses to use.
    /// </summary>
    protected ShopMenu m_shopMenu;
}
