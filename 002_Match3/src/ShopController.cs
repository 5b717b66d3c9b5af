/*
 * Fills the shop window once on Start with enabled items that cost more than 0, ordered by
 * required level and then by cost. Three toggles filter the list, and the inventory tab also shows
 * the inventory panel with an empty placeholder. Scrolling stays off until the window reports the
 * Open state.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PetsM3;
using PetsM3.Data;
using System.Linq;
using I2.Loc;

public class ShopController : MonoBehaviour
{
    public Toggle toggleStore;
    public Toggle toggleAnimals;
    public Toggle toggleInteriors;
    public GameObject shopItem;
    public ScrollRect scrollRect;
    public Transform itemsContainer;
    public Text title;
    public GameObject empty;
    private Window window;
    private List<ShopItemController> items;

    void Start()
    {
        window = GetComponentInParent<Window>();
        // Requires a parent Window with a "Background/Header/Header Text" child under it.
        title = window.transform.FindChild("Background/Header/Header Text").GetComponent<Text>();
        // Scrolling stays off until Update sees the window in the Open state.
        scrollRect.enabled = false;
        GetComponent<PetsM3.UI.Inventory>().Init();
        items = new List<ShopItemController>();
        var itemsToShow = PetsM3.UI.Main.items.data.Values.Where(_i => _i.model.cost > 0 && _i.enabled).OrderBy(t => t.model.requiredLevel).ThenBy(t => t.model.cost);
        foreach (var item in itemsToShow)
        {
            var itemObj = UnityEngine.Object.Instantiate(shopItem);
            itemObj.transform.SetParent(itemsContainer, false);
            var itemCtrl = itemObj.GetComponent<ShopItemController>();
            itemCtrl.data = item;
            items.Add(itemCtrl);
        }
        // The active tab's toggle is moved to the last sibling so it draws on top. The Items tab
        // starts active.
        toggleInteriors.transform.SetAsLastSibling();
        RefreshItems("Items");
        toggleStore.onValueChanged.AddListener(OnStoreValueChanged);
        toggleAnimals.onValueChanged.AddListener(OnAnimalsValueChanged);
        toggleInteriors.onValueChanged.AddListener(OnInteriorsValueChanged);
    }

    void Update()
    {
        if (window && window.GetState() == Window.State.Open) scrollRect.enabled = true;
    }

    private void RefreshItems(string path)
    {
        if (path == "Store")
        {
            title.text = ScriptLocalization.Get("[InventoryWindowHeader]");
            // The placeholder shows only when Show reports 0 items.
            empty.SetActive(PetsM3.UI.Inventory.instance.Show() == 0);
        }
        else
        {
            title.text = ScriptLocalization.Get("[ShopWindowHeader]");
            PetsM3.UI.Inventory.instance.Hide();
            empty.SetActive(false);
        }

        foreach (var item in items)
        {
            // Pets appear only under "Animals", and items that are neither Pet nor RoomData appear
            // only under "Items". "Store" matches neither, so every entry is hidden, and RoomData
            // items never appear on any tab.
            item.gameObject.SetActive((item.data.GetCom<Pet>() && path == "Animals") || (!item.data.GetCom<Pet>() && !item.data.GetCom<RoomData>() && path == "Items"));
        }
    }

    /// <summary>
    /// A toggle also fires with false when it is deselected, so only the newly selected tab reacts.
    /// </summary>
    private void OnStoreValueChanged(bool isOn)
    {
        if (isOn)
        {
            toggleStore.transform.SetAsLastSibling();
            RefreshItems("Store");
        }
    }

    private void OnAnimalsValueChanged(bool isOn)
    {
        if (isOn)
        {
            toggleAnimals.transform.SetAsLastSibling();
            RefreshItems("Animals");
        }
    }

    private void OnInteriorsValueChanged(bool isOn)
    {
        if (isOn)
        {
            toggleInteriors.transform.SetAsLastSibling();
            RefreshItems("Items");
        }
    }
}
