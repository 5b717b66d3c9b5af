/*
 * Holds the purchase dialog's widgets; ShopItemController fills them in and wires both buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyInfoWindow : MonoBehaviour
{
    public Image icon;
    public Text itemName;
    public Text itemDescription;
    public Text itemCost;
    public Text itemGlory;
    public Button buttonBuy;
    public Button buttonCancel;
}
