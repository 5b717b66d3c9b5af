/*
 * Builds the main menu scene and its prefabs from code. Register maps the scene name, the
 * "main_menu" text view and every prefab path to a builder. The builders then fetch each other
 * through Resources.Load with those same paths; for example, Menu loads the MainController prefab,
 * which in turn loads HomesPanel, RoomsUI, Home and UnlockHomeEffect. Create builds the camera and
 * music object, then the menu, then the room, passing the menu in so the room can give it the
 * laser parent. RoomView describes the live room from RoomItemManager.instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PetsM3;
using PetsM3.UI;

/// <summary>
/// The "main_menu" scene: the menu with its buttons, windows' contents and the MainController,
/// and the current room with its items, pets and their navigation; and the prefabs these use.
/// </summary>
public static class MainMenuScene
{
    /// <summary>
    /// Each path string here must match the path used by the Resources.Load calls in the builders
    /// below. Furniture, Pet and RoomPrefab are shared by several paths with different names or
    /// sizes.
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene("main_menu", Create);
        Game.views["main_menu"] = RoomView;
        Host.RegisterPrefab("MainMenu/Fade", () => Build.Image("Fade", null).gameObject);
        Host.RegisterPrefab("MainMenu/MainController", MainController);
        Host.RegisterPrefab("MainMenu/HomesPanel", HomesPanel);
        Host.RegisterPrefab("MainMenu/Home", Home);
        Host.RegisterPrefab("MainMenu/RoomsUI", () => Build.UI<RoomsUI>("RoomsUI", null).gameObject);
        Host.RegisterPrefab("MainMenu/RoomsWindow", RoomsWindow);
        Host.RegisterPrefab("MainMenu/UnlockHomeEffect", UnlockHomeEffect);
        Host.RegisterPrefab("MainMenu/ShopContent", ShopContent);
        Host.RegisterPrefab("MainMenu/ShopItem", ShopItem);
        Host.RegisterPrefab("MainMenu/InventoryItem", () => Build.Button("InventoryItem", null).gameObject);
        Host.RegisterPrefab("MainMenu/BuyInfo", BuyInfo);
        Host.RegisterPrefab("MainMenu/LivesContent", () => Build.Image("LivesContent", null).gameObject);
        Host.RegisterPrefab("MainMenu/AchievementsContent", AchievementsContent);
        Host.RegisterPrefab("MainMenu/SettingsContent", SettingsContent);
        Host.RegisterPrefab("MainMenu/GlorymeterContent", GlorymeterContent);
        Host.RegisterPrefab("MainMenu/Laser", Laser);
        Host.RegisterPrefab("UI/PetMessage", () => Bubble<PetMessage>("PetMessage", true));
        Host.RegisterPrefab("UI/PetHungerMessage", () => Bubble<PetHungerMessage>("PetHungerMessage", false));
        // Sizes are the width, height and depth of each piece's picture box; the Lamp, for
        // example, is 0.5 wide and 1.6 tall.
        Host.RegisterPrefab("Furniture/Chair", () => Furniture("Chair", new Vector3(0.8f, 1f, 0f)));
        Host.RegisterPrefab("Furniture/Lamp", () => Furniture("Lamp", new Vector3(0.5f, 1.6f, 0f)));
        Host.RegisterPrefab("Furniture/Table", () => Furniture("Table", new Vector3(1.2f, 0.8f, 0f)));
        Host.RegisterPrefab("Furniture/Sofa", () => Furniture("Sofa", new Vector3(2f, 1f, 0f)));
        Host.RegisterPrefab("Pets/Cat", () => Pet("Cat"));
        Host.RegisterPrefab("Rooms/Room2000", () => RoomPrefab("Room2000"));
        Host.RegisterPrefab("Rooms/Room2001", () => RoomPrefab("Room2001"));
    }

    static void Create()
    {
        // The MainCamera tag is what Camera.main looks for.
        var camera = Build.Object("Main Camera", null, new Vector3(0f, 0f, -10f), typeof(Camera));
        camera.tag = "MainCamera";
        Build.Object("Music", null, typeof(AudioSource));
        // Menu runs first, and its controller is passed to Room, which sets the controller's
        // laserParentTransform.
        Room(Menu());
    }

    /// <summary>The menu's canvas; it comes before the room, whose scripts use what it sets up.</summary>
    static MainMenuController Menu()
    {
        // The root gets a Canvas, CanvasScaler and Animator, and the animator gets an idle clip of
        // 1 second and a hide clip of 0.5 seconds.
        GameObject root = Build.UI("MainMenu", null, typeof(Canvas), typeof(CanvasScaler), typeof(Animator));
        var animator = root.GetComponent<Animator>();
        animator.AddClip("MainMenuIdle", 1f);
        animator.AddClip("MainMenuHide", 0.5f);
        var menu = root.AddComponent<MainMenuController>();
        Transform t = root.transform;

        menu.silverMoney = Build.Text("Silver", t);
        menu.goldMoney = Build.Text("Crystals", t);
        menu.plusGoldsButton = Build.Button("PlusCrystalsButton", t);
        menu.lifesText = Build.Text("Lives", t);
        menu.nextLifeText = Build.Text("NextLife", t);
        menu.plusHeartsButton = Build.Button("PlusLivesButton", t);
        menu.glorymeterButton = Build.Button("GlorymeterButton", t);
        // The glorymeter and the three star sliders are children of the glorymeter button.
        menu.glorymeter = Build.Slider("Glorymeter", menu.glorymeterButton.transform);
        menu.star1 = Build.Slider("Star1", menu.glorymeterButton.transform);
        menu.star2 = Build.Slider("Star2", menu.glorymeterButton.transform);
        menu.star3 = Build.Slider("Star3", menu.glorymeterButton.transform);
        menu.roomThumbnail = Build.Image("RoomThumbnail", t);

        menu.playButton = Build.Button("PlayButton", t, "");
        menu.shopButton = Build.Button("ShopButton", t);
        menu.roomsButton = Build.Button("RoomsButton", t);
        // The button's On Click list in the scene opens the homes list (RoomsManager.Show).
        var rooms = Resources.Load<RoomsManager>("MainMenu/MainController");
        // The listener goes to the RoomsManager on the MainController prefab loaded here; the same
        // resource is loaded again below as MainController.
        menu.roomsButton.onClick.AddListener(rooms.Show);
        menu.inventoryButton = Build.Button("InventoryButton", t);
        menu.achievementsButton = Build.Button("AchievementsButton", t);
        // The not-received-bonuses badge sits on the achievements button, with its count text
        // inside it.
        menu.notReceivedBonusesObj = Build.Image("NotReceivedBonuses", menu.achievementsButton.transform).gameObject;
        menu.notReceivedBonusesText = Build.Text("Count", menu.notReceivedBonusesObj.transform);
        menu.friendsButton = Build.Button("FriendsButton", t);
        menu.settingsButton = Build.Button("SettingsButton", t);
        menu.getFreeCrystalsButton = Build.Button("GetFreeCrystalsButton", t);
        // The laser toggle starts off and gets a CanvasGroup on its object.
        menu.laserToggle = Build.Toggle("LaserToggle", t, false);
        menu.laserToggle.gameObject.AddComponent<CanvasGroup>();

        // These are the prefabs registered in Register, loaded by the same paths;
        // MainMenu/MainController is read both as RoomsManager above and as MainController here.
        menu.fade = Resources.Load<GameObject>("MainMenu/Fade");
        menu.controller = Resources.Load<MainController>("MainMenu/MainController");
        menu.shopContent = Resources.Load<GameObject>("MainMenu/ShopContent");
        menu.roomsWindow = Resources.Load<GameObject>("MainMenu/RoomsWindow");
        menu.lifesContent = Resources.Load<GameObject>("MainMenu/LivesContent");
        menu.achievementsContent = Resources.Load<GameObject>("MainMenu/AchievementsContent");
        menu.settingsContent = Resources.Load<GameObject>("MainMenu/SettingsContent");
        menu.glorymeterContent = Resources.Load<GameObject>("MainMenu/GlorymeterContent");
        menu.laserPrefab = Resources.Load<GameObject>("MainMenu/Laser");
        return menu;
    }

    /// <summary>
    /// The room: its background (whose sprite and floor corners NewRoomController sets), the
    /// floor's depth and heights for items and pets, the pets' grid and their monologues.
    /// </summary>
    static void Room(MainMenuController menu)
    {
        // The room root holds the background, the items manager, the pet navigator and the
        // monologues as children, and it becomes the laser's parent.
        GameObject room = Build.Object("Room", null);
        var background = Build.Object("Background", room.transform, new Vector3(0f, 0f, 5f), typeof(SpriteRenderer), typeof(RoomSettings));
        // NewRoomController puts the corners at the collider's world extents in this scaled space,
        // so with scale 2 the floor runs from x = -2 to 2.
        background.transform.localScale = new Vector3(2f, 2f, 1f);
        // RoomSettings gets the two corner transforms, which are children of the background and so
        // carry the scale set above.
        var settings = background.GetComponent<RoomSettings>();
        settings.leftCorner = Build.Object("LeftCorner", background.transform).transform;
        settings.rightCorner = Build.Object("RightCorner", background.transform).transform;
        // NewRoomController sits on the room root and reaches the background through this
        // SpriteRenderer reference.
        room.AddComponent<NewRoomController>().background = background.GetComponent<SpriteRenderer>();

        var items = Build.Object("RoomItems", room.transform).AddComponent<RoomItemManager>();
        // RoomItemManager gets a distance range of 0 to 4, and height values of -1 and -3 in its
        // min and max fields.
        items.minDistance = 0f;
        items.maxDistance = 4f;
        items.minHeight = -1f;
        items.maxHeight = -3f;

        var navigator = Build.Object("PetNavigator", room.transform).AddComponent<PetNavigator>();
        // PetNavigator gets a pet radius of 0.8 world units.
        navigator.petRadius = 0.8f;

        var monologues = Build.Object("PetMonologues", room.transform).AddComponent<PetMonologues>();
        // There are four events, each with a single bracketed message, built by Monologue.
        monologues.events = new[]
        {
            Monologue("welcome", "[Welcome1]"),
            Monologue("first_welcome", "[FirstWelcome1]"),
            Monologue("win", "[Win1]"),
            Monologue("fail", "[Fail1]")
        };
        // This is the one link from the room back to the menu, which is why Menu must exist before
        // Room.
        menu.laserParentTransform = room.transform;
    }

    /// <summary>What stands in the room: each item with its place on the floor (x, depth).</summary>
    static string RoomView()
    {
        // Without a RoomItemManager instance the view is empty; Unity's bool test also treats a
        // destroyed one as missing.
        if (!RoomItemManager.instance)
        {
            return "";
        }
        var entries = new List<string>();
        // GetComponentsInChildren also checks the manager's own object and, by default, skips
        // inactive children.
        foreach (RoomItem item in RoomItemManager.instance.GetComponentsInChildren<RoomItem>())
        {
            Vector3 p = item.transform.position;
            // Position x and z print with one decimal in the invariant culture, so the decimal
            // point never turns into a comma. An item at (2.04, 0, 3.5) reads as its shown name
            // followed by " (2.0, 3.5)".
            string entry = Game.Shown(item.gameObject) + string.Format(System.Globalization.CultureInfo.InvariantCulture, " ({0:0.0}, {1:0.0})", p.x, p.z);
            PetAnimator pet = item.GetCom<PetAnimator>();
            if (pet)
            {
                // Eating is checked before moving, so a pet flagged for both reads "eating"; if
                // neither is set, nothing is added.
                entry += pet.animator.GetBool("isEating") ? " eating" : pet.animator.GetBool("isMoving") ? " walking" : "";
            }
            entries.Add(entry);
        }
        // With no items, the line reads "Room <id>: empty".
        return "Room " + GameData.instance.currentRoomId + ": " + (entries.Count > 0 ? string.Join("; ", entries) : "empty") + "\n";
    }

    /// <summary>
    /// params lets one event take several messages, all put into a single Monologues entry.
    /// </summary>
    static PetMonologues.Events Monologue(string name, params string[] messages)
    {
        return new PetMonologues.Events
        {
            name = name,
            monologues = new[] { new PetMonologues.Monologues { messages = messages } }
        };
    }

    static GameObject MainController()
    {
        // RoomsManager and MainController share the root, and MainController.rooms points at that
        // RoomsManager; the prefabs they need are loaded by their registered paths.
        var root = Build.Object("MainController", null);
        var rooms = root.AddComponent<RoomsManager>();
        rooms.roomsUI = Resources.Load<RoomsUI>("MainMenu/RoomsUI");
        rooms.roomUIPrefab = Resources.Load<RoomItemUI>("MainMenu/Home");
        rooms.unlockHomeEffect = Resources.Load<GameObject>("MainMenu/UnlockHomeEffect");
        var controller = root.AddComponent<MainController>();
        controller.rooms = rooms;
        controller.homesPanel = Resources.Load<HomesPanel>("MainMenu/HomesPanel");
        return root;
    }

    static GameObject HomesPanel()
    {
        // The panel's own object carries the Image and HomesPanel, and homes are laid out
        // vertically in the Homes container.
        var panel = Build.UI("HomesPanel", null, typeof(Image)).AddComponent<HomesPanel>();
        Build.Text("Title", panel.transform, "Homes");
        panel.container = Build.UI("Homes", panel.transform, typeof(VerticalLayoutGroup)).transform;
        panel.closeButton = Build.Button("CloseHomes", panel.transform);
        return panel.gameObject;
    }

    /// <summary>One home of the list: its picture, name and stars, and the lock of a closed one.</summary>
    static GameObject Home()
    {
        var button = Build.Button("Home", null);
        // The RoomItemUI keeps a reference to the button it sits on, and the locked text is kept
        // as its GameObject.
        var home = button.gameObject.AddComponent<RoomItemUI>();
        home.button = button;
        home.icon = Build.Image("Icon", button.transform);
        home.roomName = Build.Text("Name", button.transform);
        home.stars = Build.Text("Stars", button.transform);
        home.locked = Build.Text("Locked", button.transform, "locked").gameObject;
        return button.gameObject;
    }

    /// <summary>The passage to the homes list; it removes itself.</summary>
    static GameObject RoomsWindow()
    {
        var root = Build.UI("RoomsWindow", null, typeof(Image));
        // DestroyTimer is set to 0.5 here and to 1 on the unlock effect below.
        root.AddComponent<DestroyTimer>().time = 0.5f;
        return root;
    }

    static GameObject UnlockHomeEffect()
    {
        var root = Build.UI("UnlockHomeEffect", null, typeof(Image));
        root.AddComponent<DestroyTimer>().time = 1f;
        return root;
    }

    /// <summary>The shop: tabs for the store (inventory), animals and interiors, and the item list.</summary>
    static GameObject ShopContent()
    {
        GameObject root = Build.UI("ShopContent", null);
        // ShopController and Inventory share the root, and the item grid and the inventory grid
        // are both children of the scroll rect.
        var shop = root.AddComponent<ShopController>();
        var inventory = root.AddComponent<Inventory>();
        var tabs = Build.UI("Tabs", root.transform).AddComponent<ToggleGroup>();
        shop.toggleStore = Tab("StoreTab", tabs, false);
        shop.toggleAnimals = Tab("AnimalsTab", tabs, false);
        // Only the interiors tab starts on.
        shop.toggleInteriors = Tab("InteriorsTab", tabs, true);
        shop.scrollRect = Build.UI<ScrollRect>("Scroll", root.transform);
        shop.itemsContainer = Build.UI("Items", shop.scrollRect.transform, typeof(GridLayoutGroup)).transform;
        inventory.container = Build.UI("Inventory", shop.scrollRect.transform, typeof(GridLayoutGroup)).transform;
        inventory.itemPrefab = Resources.Load<GameObject>("MainMenu/InventoryItem");
        shop.empty = Build.Text("Empty", root.transform, "Empty").gameObject;
        shop.shopItem = Resources.Load<GameObject>("MainMenu/ShopItem");
        return root;
    }

    static Toggle Tab(string name, ToggleGroup group, bool isOn)
    {
        // The toggle is parented under the group's object and also assigned to the group, since
        // parenting alone does not join a ToggleGroup.
        var toggle = Build.Toggle(name, group.transform, isOn);
        toggle.group = group;
        return toggle;
    }

    /// <summary>A shop entry: the open face shows the cost, the closed one the level it opens at.</summary>
    static GameObject ShopItem()
    {
        var button = Build.Button("ShopItem", null);
        var item = button.gameObject.AddComponent<ShopItemController>();
        item.buyInfoContent = Resources.Load<GameObject>("MainMenu/BuyInfo");
        item.icon = Build.Image("Icon", button.transform);
        // Open and Closed are CanvasGroup children of the button; the cost icon and value live
        // under Open, and the required level lives under Closed.
        item.open = Build.UI<CanvasGroup>("Open", button.transform);
        item.costIcon = Build.Image("CostIcon", item.open.transform);
        item.costValue = Build.Text("Cost", item.open.transform);
        item.close = Build.UI<CanvasGroup>("Closed", button.transform);
        item.requiredLevel = Build.Text("RequiredLevel", item.close.transform);
        return button.gameObject;
    }

    static GameObject BuyInfo()
    {
        // The window is built on its own UI object, with labelled Buy and Cancel buttons.
        var info = Build.UI<BuyInfoWindow>("BuyInfo", null);
        Transform t = info.transform;
        info.icon = Build.Image("Icon", t);
        info.itemName = Build.Text("Name", t);
        info.itemDescription = Build.Text("Description", t);
        info.itemCost = Build.Text("Cost", t);
        info.itemGlory = Build.Text("Glory", t);
        info.buttonBuy = Build.Button("Buy", t, "Buy");
        info.buttonCancel = Build.Button("Cancel", t, "Cancel");
        return info.gameObject;
    }

    static GameObject AchievementsContent()
    {
        // The list is a single Text, with a Receive button beside it.
        var content = Build.UI<AchievementsContent>("AchievementsContent", null);
        content.listText = Build.Text("List", content.transform);
        content.receiveButton = Build.Button("ReceiveButton", content.transform, "Receive");
        return content.gameObject;
    }

    /// <summary>Music and sound switches (an "Off" mark shows when off), language and Google Play.</summary>
    static GameObject SettingsContent()
    {
        Transform root = Build.UI("SettingsContent", null).transform;
        // The music and sound buttons each get a CanvasGroup and their trigger component, whose
        // backgroundOnDisable is the Off text built as their child.
        var music = Build.Button("MusicButton", root).gameObject;
        music.AddComponent<CanvasGroup>();
        music.AddComponent<MusicTriggerButton>().backgroundOnDisable = Build.Text("Off", music.transform, "off").gameObject;
        var sound = Build.Button("SoundButton", root).gameObject;
        sound.AddComponent<CanvasGroup>();
        sound.AddComponent<SoundsTriggerButton>().backgroundOnDisable = Build.Text("Off", sound.transform, "off").gameObject;
        Build.Button("LanguageButton", root, "Language").gameObject.AddComponent<LanguagesButton>();
        var googlePlay = Build.Button("GooglePlayButton", root, "Google Play");
        // GooglePlayButton is given the Button on its own object.
        googlePlay.gameObject.AddComponent<GooglePlayButton>().button = googlePlay;
        return root.gameObject;
    }

    static GameObject GlorymeterContent()
    {
        Transform root = Build.UI("GlorymeterContent", null).transform;
        Build.Text("Info", root, "Furnish your rooms to fill the glorymeter and earn up to three stars for each room.");
        return root.gameObject;
    }

    /// <summary>The laser toy and its dot on the floor.</summary>
    static GameObject Laser()
    {
        var laser = Build.Object("Laser", null).AddComponent<LaserToy>();
        // The Dot is a child of the laser, so it moves with it.
        laser.dot = Build.Object("Dot", laser.transform, typeof(SpriteRenderer));
        return laser.gameObject;
    }

    /// <summary>A speech bubble; the hunger bubble shows a bowl instead of words.</summary>
    static GameObject Bubble<T>(string name, bool words) where T : PetMessage
    {
        // T must derive from PetMessage, so both bubble kinds have its text field; the hunger
        // bubble leaves it unset and gets a Bowl image instead.
        var bubble = Build.UI(name, null, typeof(Image)).AddComponent<T>();
        if (words)
        {
            bubble.text = Build.Text("Text", bubble.transform);
        }
        else
        {
            Build.Image("Bowl", bubble.transform);
        }
        return bubble.gameObject;
    }

    /// <summary>A piece of furniture: its picture's box blocks the pets' way.</summary>
    static GameObject Furniture(string name, Vector3 size)
    {
        var item = Build.Object(name, null, typeof(SpriteRenderer)).AddComponent<RoomItem>();
        // Furniture gets an empty components list, while a pet's holds its PetAnimator.
        item.components = new List<MonoBehaviour>();
        // The bounds are centred at half the height, so the box rises from the pivot. The Lamp
        // (0.5, 1.6), for example, spans y 0 to 1.6 and x -0.25 to 0.25.
        item.GetComponent<SpriteRenderer>().localBounds = new Bounds(new Vector3(0f, size.y / 2f, 0f), size);
        return item.gameObject;
    }

    /// <summary>
    /// A pet: the item, its model with the animator (idle clip and the idle tricks that PetAI
    /// triggers) and the AI, and the collider that follows the picture.
    /// </summary>
    static GameObject Pet(string name)
    {
        var item = Build.Object(name, null).AddComponent<RoomItem>();
        // The animator, PetAnimator and PetAI live on the Model child, not on the RoomItem root,
        // and PetAI gets the root item.
        GameObject model = Build.Object("Model", item.transform, typeof(Animator));
        var animator = model.GetComponent<Animator>();
        // Clip lengths are 1 second for idle, and 1.5 seconds each for idle2 and idle3.
        animator.AddClip("idle", 1f);
        animator.AddClip("idle2", 1.5f);
        animator.AddClip("idle3", 1.5f);
        var anim = model.AddComponent<PetAnimator>();
        anim.animator = animator;
        var ai = model.AddComponent<PetAI>();
        ai.item = item;
        anim.colliderController = Build.Object("Collider", model.transform, typeof(BoxCollider2D)).AddComponent<ColliderController>();
        // The collider object holds the Picture renderer as its child, and ColliderController gets
        // that renderer.
        anim.colliderController.rend = Build.Object("Picture", anim.colliderController.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        item.components = new List<MonoBehaviour> { anim };
        return item.gameObject;
    }

    /// <summary>A room's prefab: its background with the floor's corners.</summary>
    static GameObject RoomPrefab(string name)
    {
        var settings = Build.Object(name, null, typeof(SpriteRenderer)).AddComponent<RoomSettings>();
        // The corners sit at local (-1, -1) and (1, -1), two units apart at the same height.
        settings.leftCorner = Build.Object("LeftCorner", settings.transform, new Vector3(-1f, -1f, 0f)).transform;
        settings.rightCorner = Build.Object("RightCorner", settings.transform, new Vector3(1f, -1f, 0f)).transform;
        return settings.gameObject;
    }
}
