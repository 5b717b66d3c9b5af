using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using PetsM3.Data;
using PetsM3.UI;

/// <summary>
/// One room in the homes list. An opened room is entered on click; a closed one opens once the
/// stars of all rooms reach its requiredStars.
/// </summary>
public class RoomItemUI : MonoBehaviour
{
    public ApartmentInfo info;
    public ItemData data;
    public Button button;
    public Image icon;
    public Text roomName;
    public Text stars;
    public GameObject locked;

    bool listening;

    bool IsOpened
    {
        get { return info != null && info.isOpened; }
    }

    /// <summary>
    /// Shows the room's picture, name and stars: the room's own out of 3 when opened, the player's
    /// out of the required ones when closed.
    /// </summary>
    public void Init()
    {
        icon.sprite = data.icon;
        string localizedName = ScriptLocalization.Get("Items/" + data.model.name);
        roomName.text = string.IsNullOrEmpty(localizedName) ? data.model.name : localizedName;
        locked.SetActive(!IsOpened);
        stars.text = IsOpened ? GameData.instance.GetStarsCount(info) + "/3"
            : GameData.instance.GetStarsCount() + "/" + data.GetCom<RoomData>().model.requiredStars;
        if (!listening)
        {
            button.onClick.AddListener(OnClick);
            listening = true;
        }
    }

    void OnClick()
    {
        if (IsOpened)
        {
            Main.controller.homesPanel.Hide();
            Main.rooms.ChangeRoom(this);
            return;
        }
        int requiredStars = data.GetCom<RoomData>().model.requiredStars;
        if (GameData.instance.GetStarsCount() < requiredStars)
        {
            Window.ShowMessage(ScriptLocalization.Get("[WarningHeader]"), string.Format(ScriptLocalization.Get("[NotEnoughStarsMessage]"), requiredStars));
            return;
        }
        info = GameData.instance.OpenApartment(data.model.id);
        GameData.instance.IncrementCounter(GameData.COUNTER_ROOM_UNLOCKED, 1);
        GameData.instance.Save();
        if (Main.rooms.unlockHomeEffect)
        {
            Instantiate(Main.rooms.unlockHomeEffect, transform);
        }
        Init();
    }
}
