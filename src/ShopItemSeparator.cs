/*
 * A heading row whose label shows whatever SetName is given.
 */
using UnityEngine;

public class ShopItemSeparator : MonoBehaviour
{
    public void SetName(string name)
    {
        m_name.text = name;
    }

    [SerializeField]
    private UILabel m_name;
}
