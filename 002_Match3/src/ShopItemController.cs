/*
 * Shows one shop entry and handles buying it. Start fills in the icon, cost and required-level
 * text, and unlocks the entry once the player's level reaches the requirement. A click opens a
 * purchase dialog built on BuyInfoWindow. Confirming checks silver money and the room's pet or
 * furniture limit, adds the item to the current room, records the purchase, refreshes the menu
 * values and closes the windows.
 */
using UnityEngine;
using UnityEngine.UI;
using PetsM3.Data;
using PetsM3;

public class ShopItemController : MonoBehaviour
{
    public ItemData data;
    public GameObject buyInfoContent;
    public Image icon;
    public CanvasGroup open;
    public Image costIcon;
    public Text costValue;
    public CanvasGroup close;
    public Text requiredLevel;
    private bool _isOpened;
    private readonly string localizationPrefix = "Items/";

    void Start()
    {
        Button itemButton = GetComponent<Button>();
        icon.sprite = data.icon;
        costValue.text = data.model.cost.ToString();
        // The distance from the displayed level, which is currentLevel + 1, to the requirement.
        // For example, requiredLevel 5 and currentLevel 2 give |5 - 2 - 1| = 2.
        int reqLevelInt = Mathf.Abs(data.model.requiredLevel - GameData.instance.currentLevel - 1);
        requiredLevel.text = string.Format(I2.Loc.ScriptLocalization.Get("[RequiredLevelMsg]") + " {0}\r\n{1}", reqLevelInt, Extenders.Decline(reqLevelInt, I2.Loc.ScriptLocalization.Get("[LevelNominative]"), I2.Loc.ScriptLocalization.Get("[LevelSingular]"), I2.Loc.ScriptLocalization.Get("[LevelPlural]")));
        // Unlocked when the requirement is at most the displayed level. For example, requiredLevel
        // 3 and currentLevel 2 gives 3 <= 3, so the entry is open.
        _isOpened = data.model.requiredLevel <= GameData.instance.currentLevel + 1 ? true : false;
        if (itemButton)
        {
            itemButton.onClick.AddListener(OnButtonClick);
            itemButton.interactable = _isOpened;
        }

        open.gameObject.SetActive(_isOpened);
        close.gameObject.SetActive(!_isOpened);
        open.alpha = 1;
        close.alpha = 1;
        // Locked entries get their icon dimmed to half opacity.
        if (_isOpened == false)
        {
            Color iconAlpha = icon.color;
            iconAlpha.a = 0.5f;
            icon.color = iconAlpha;
        }
    }

    void OnButtonClick()
    {
        if (_isOpened)
        {
            var dialog = Window.Show(I2.Loc.ScriptLocalization.Get("[PurchaseWindowHeader]"), buyInfoContent, true);
            BuyInfoWindow buyWindow = dialog.GetComponent<BuyInfoWindow>();
            buyWindow.icon.sprite = icon.sprite;
            // Looks up "Items/" plus the model name and falls back to the raw name when the
            // translation is empty. The description is handled the same way.
            string dataName = I2.Loc.ScriptLocalization.Get(localizationPrefix + data.model.name);
            buyWindow.itemName.text = string.IsNullOrEmpty(dataName) ? data.model.name : dataName;
            string dataDescription = I2.Loc.ScriptLocalization.Get(localizationPrefix + data.model.description);
            buyWindow.itemDescription.text = string.IsNullOrEmpty(dataDescription) ? data.model.description : dataDescription;
            buyWindow.itemCost.text = costValue.text;
            buyWindow.itemGlory.text = "+" + ItemsManager.CalcGlory(data.model.cost) + " " + I2.Loc.ScriptLocalization.Get("[ItemGloryTextToGlory]");
            // The listeners attach to the freshly shown dialog, so each click wires a new
            // instance.
            buyWindow.buttonBuy.onClick.AddListener(OnDialogButtonClickYes);
            buyWindow.buttonCancel.onClick.AddListener(OnDialogButtonClickNo);
        }
    }

    void OnDialogButtonClickYes()
    {
        int money = GameData.instance.silverMoney;
        // Only Pet and Furniture items are checked against room limits; any other type goes
        // straight to purchase.
        if (money < data.model.cost)
        {
            Window.ShowMessage(I2.Loc.ScriptLocalization.Get("[WarningHeader]"), I2.Loc.ScriptLocalization.Get("[NotEnoughMoneyText]"));
        }
        else
        {
            if (data.itemType == ItemType.Pet)
            {
                if (RoomItemManager.instance.CanAddPetToRoom() == false)
                {
                    Window.ShowMessage(I2.Loc.ScriptLocalization.Get("[WarningHeader]"), I2.Loc.ScriptLocalization.Get("[CatsLimitInRoomMessage]"));
                    return;
                }
            }
            else if (data.itemType == ItemType.Furniture)
            {
                if (RoomItemManager.instance.CanAddFurnitureToRoom() == false)
                {
                    Window.ShowMessage(I2.Loc.ScriptLocalization.Get("[WarningHeader]"), I2.Loc.ScriptLocalization.Get("[ItemsLimitInRoomMessage]"));
                    return;
                }
            }

            money -= data.model.cost;
            // The item is added to the room first, and the returned room item is then recorded for
            // the current room.
            var roomItem = RoomItemManager.instance.AddItem(data, true);
            GameData.instance.BuyNewApartmentItem(roomItem, GameData.instance.currentRoomId);
            MainMenuController.instance.RefreshValues();
            // Closes the window that holds this entry, then Window.instance.
            GetComponentInParent<Window>().Close();
            Window.instance.Close();
        }
    }

    void OnDialogButtonClickNo()
    {
        Window.instance.Close();
    }
}
