/*
 * Runs the main menu screen. It wires buttons to windows, animates the shown silver and crystal
 * counts toward the GameData values, shows lives and the time to the next life, toggles a laser
 * toy, and shows or hides a button for crystals from rewarded ads. Awake calls Init, which builds
 * the fade overlay and UI controller, or loads the loader scene if GameData is not initialized.
 * Start wires the listeners and hides some buttons below level 1. Update polls GameData every
 * frame, and SimpleEvents callbacks refresh the achievements badge and the ads button.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    /// <summary>
    /// Multiplies deltaTime in both count animations, so one run lasts about
    /// 1/refreshAnimationSpeed seconds: at 2, about half a second.
    /// </summary>
    public float refreshAnimationSpeed = 2f;

    //Buttons:
    public Button shopButton;
    public GameObject shopContent;
    public Button roomsButton;
    public GameObject roomsWindow;
    public Button inventoryButton;
    public Button playButton;
    public Button plusHeartsButton;
    public GameObject lifesContent;
    public Button plusGoldsButton;
    public Button achievementsButton;
    public GameObject achievementsContent;
    public GameObject notReceivedBonusesObj;
    public Text notReceivedBonusesText;
    public Button friendsButton;
    public Button settingsButton;
    public GameObject settingsContent;
    public Button glorymeterButton;
    public GameObject glorymeterContent;
    public Button getFreeCrystalsButton;
    public GameObject getFreeCrystalsContent;

    Coroutine refreshGetFreeCrystalsButtonCo;
    /// <summary>
    /// Set in Start past level 1; while true, Update checks each frame whether an ad partnership is
    /// available yet.
    /// </summary>
    bool waitAdsIniting;

    //Laser
    public Toggle laserToggle;
    public GameObject laserPrefab;
    public Transform laserParentTransform;
    public bool pointerOverLaserToggleButton;
    LaserToy laserScript;

    //UI Texts
    public Text silverMoney;
	public Text goldMoney;

	public Slider glorymeter;
	public Slider star1;
	public Slider star2;
	public Slider star3;    

    public GameObject fade;

    public Text lifesText;
    public Text nextLifeText;

    public Image roomThumbnail;

    /// <summary>
    /// Set in Init and cleared in OnDestroy, so it points at the live menu.
    /// </summary>
    public static MainMenuController instance;
    public PetsM3.UI.MainController controller;

    /// <summary>
    /// Values currently shown on the labels; Update compares them with GameData to decide when to
    /// animate.
    /// </summary>
    int curSilverMoneyValue;
    /// <summary>
    /// Starts at -1, so even a gold amount of 0 differs and the first Update writes the crystals
    /// label.
    /// </summary>
    int curCrystalsValue = -1;

	/// <summary>
	/// Non-null only while an animation runs; each coroutine clears its own handle at the end so
	/// Update can start another.
	/// </summary>
	Coroutine refreshSilverCo;
	Coroutine refreshCrystalsCo;

    void OnEnable()
    {
        // Registered on every enable and unregistered in OnDisable. OnAdsShown passes its payload
        // as the delay argument, where a non-float means the mediation delay is used.
        SimpleEvents.RegisterEventReceiver("OnNewAchievementShown", this, RefreshAchievementsButton);
        SimpleEvents.RegisterEventReceiver("OnBonusReceived", this, RefreshAchievementsButton);
        SimpleEvents.RegisterEventReceiver("OnAdsShown", this, RefreshGetFreeCrystalsButton);
    }

    void OnDisable()
    {
        SimpleEvents.UnregisterEventReceiver("OnNewAchievementShown", this);
        SimpleEvents.UnregisterEventReceiver("OnBonusReceived", this);
        SimpleEvents.UnregisterEventReceiver("OnAdsShown", this);

        StopAllCoroutines();
        // StopAllCoroutines does not clear stored handles. Clearing them keeps
        // RefreshGetFreeCrystalsButton from stopping a dead coroutine, and lets Update restart
        // the money animations after re-enabling.
        refreshGetFreeCrystalsButtonCo = null;
        refreshSilverCo = null;
        refreshCrystalsCo = null;
    }

    void Awake()
    {
        // Routes the scene's Music AudioSource through AudioManager's music group; a missing
        // object or component is skipped.
        GameObject go = GameObject.Find("Music");

        if (go)
        {
            AudioSource audio = go.GetComponent<AudioSource>();
            
            if(audio)
            {
                audio.outputAudioMixerGroup = AudioManager.instance.musicGroup;
            }
        }

        // Running Init from Awake makes instance, fade and controller exist before any Start runs.
        Init();
    }

    void OnDestroy()
    {
        // Unregistered here, because Start may have registered it when no pets were owned yet.
        SimpleEvents.UnregisterEventReceiver("OnPetBought", this);
        instance = null;
    }

    public void Init()
    {
        instance = this;

        // Replaces the prefab reference with a scene copy under this menu; false keeps the copy's
        // local layout.
        fade = Instantiate(fade);
        fade.transform.SetParent(transform, false);
        
        FadeOut();

        // Same replace pattern for the controller; its Init runs before the GameData check, so it
        // also runs when the loader scene is about to load.
        controller = Instantiate(controller);
        
        // Start init main menu
        controller.Init();

        // Without initialized data, the loader scene is loaded and the room thumbnail is left
        // unset.
        if (!GameData.instance.initialized)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("loader");

            return;
        }

        ApartmentInfo apartmentInfo = GameData.instance.GetCurrentRoom();

        PetsM3.Data.ItemData itemData = PetsM3.UI.Main.items.data[apartmentInfo.GetApartmentData().id];

        roomThumbnail.sprite = itemData.icon;
    }

	void Start ()
    {
        shopButton.onClick.AddListener(OnShopButtonClick);

        // Level gating: below level 1 the rooms, achievements and settings buttons are hidden
        // instead of wired.
        if (GameData.instance.currentLevel >= 1)
        {
            roomsButton.onClick.AddListener(OnRoomsButtonClick);
        }
        else
        {
            roomsButton.gameObject.SetActive(false);
        }

        if(inventoryButton)
        {
            inventoryButton.gameObject.SetActive(false);
        }

        // The play button gets its behaviour from a PlayButtonController added at runtime.
        playButton.gameObject.AddComponent<PlayButtonController>();

        plusHeartsButton.onClick.AddListener(OnPlusHeartsButtonClick);
        plusGoldsButton.onClick.AddListener(OnPlusGoldsButtonClick);

        if (GameData.instance.currentLevel >= 1)
        {
            achievementsButton.onClick.AddListener(OnAchievementsButtonClick);
        }
        else
        {
            achievementsButton.gameObject.SetActive(false);
        }

        friendsButton.onClick.AddListener(OnFriendsButtonClick);

        if (GameData.instance.currentLevel >= 1)
        {
            settingsButton.onClick.AddListener(OnSettingsButtonClick);
        }
        else
        {
            settingsButton.gameObject.SetActive(false);
        }

        glorymeterButton.onClick.AddListener(OnGlorymeterBarClick);

        if(laserToggle)
        {
            laserToggle.onValueChanged.AddListener(OnLaserToggleClicked);

            // With no different pets counted, the toggle stays hidden until an OnPetBought event
            // reaches RefreshLaserToggle.
            if (GameData.instance.GetCounterValue("DIFFERENET_PETS") <= 0)
            {
                laserToggle.gameObject.SetActive(false);

                SimpleEvents.RegisterEventReceiver("OnPetBought", this, RefreshLaserToggle);
            }
        }

        if(getFreeCrystalsButton)
        {
            getFreeCrystalsButton.onClick.AddListener(OnGetFreeCrystalsButtonClicked);
            // Starts hidden; only the refresh coroutine or the watch-ad callback turns it on or
            // off.
            getFreeCrystalsButton.gameObject.SetActive(false);
        }

        RefreshValues();
        // Sets the initial badge state; null is the event payload, which is ignored.
        RefreshAchievementsButton(null);

        // From level 2 on, Update waits for ads to initialize; at lower levels the button can only
        // appear after an OnAdsShown event.
        if (GameData.instance.currentLevel > 1)
        {
            waitAdsIniting = true;
        }
	}

    public void Fade()
    {
        fade.SetActive(true);
    }

    public void FadeOut()
    {
        fade.SetActive(false);
    }

    public void LoadRoom()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("loader");
    }

	public void RefreshValues()
	{
		ApartmentInfo apartmentInfo = GameData.instance.GetCurrentRoom();
		
		float glorymeterPercent = GameData.instance.GetGlorymeterPercent(apartmentInfo);
		glorymeter.value = glorymeterPercent;
		
		int starsCount = GameData.instance.GetStarsCount(apartmentInfo);

		// Each star fills over one third of the meter. For 0.5: star1 = clamp(1.52) = 1, star2 =
		// 0.17/0.33 ≈ 0.52, star3 = clamp(-0.48) = 0.
		star1.value = Mathf.Clamp01(glorymeterPercent / 0.33f);
		star2.value = Mathf.Clamp01((glorymeterPercent - 0.33f) / 0.33f);
		star3.value = Mathf.Clamp01((glorymeterPercent - 0.66f) / 0.33f);
	}

	/// <summary>
	/// Lerps from the value shown at start toward the silver amount, rereading the target each
	/// frame so changes mid-run are followed. For example, with start 100, target 200, speed 2 and
	/// a 0.1 s frame, time is 0.2 and the label shows 120. The int cast truncates, so the final
	/// lines snap to the exact amount.
	/// </summary>
	IEnumerator RefreshMoney()
	{
		float time = 0;
		int startVal = curSilverMoneyValue;
	    
	    while (time < 1.0f)
	    {
	        time += Time.deltaTime * refreshAnimationSpeed;
	        curSilverMoneyValue = (int)Mathf.Lerp(startVal, GameData.instance.silverMoney, time);
	        silverMoney.text = curSilverMoneyValue.ToString();
	        yield return null;
	    }
		
		curSilverMoneyValue = GameData.instance.silverMoney;
		silverMoney.text = curSilverMoneyValue.ToString();
		refreshSilverCo = null;
	}

	/// <summary>
	/// Same animation for goldMoney, shown on the goldMoney label; the first run starts from -1.
	/// </summary>
	IEnumerator RefreshCrystals()
	{
		float time = 0;
		int startVal = curCrystalsValue;
	    
	    while (time < 1.0f)
	    {
	        time += Time.deltaTime * refreshAnimationSpeed;
	        curCrystalsValue = (int)Mathf.Lerp(startVal, GameData.instance.goldMoney, time);
	        goldMoney.text = curCrystalsValue.ToString();
	        yield return null;
	    }

	    curCrystalsValue = GameData.instance.goldMoney;
	    goldMoney.text = curCrystalsValue.ToString();
		refreshCrystalsCo = null;
	}

	void OnShopButtonClick()
	{
        Window.Show(I2.Loc.ScriptLocalization.Get("[ShopWindowHeader]"), shopContent, false);
	}

    void OnRoomsButtonClick()
    {
        Instantiate(roomsWindow);
    }

    void OnInventoryButtonClick()
    {
	
	}

	void OnPlayButtonClick()
	{
		Window.ShowMessage(I2.Loc.ScriptLocalization.Get("[WarningHeader]"), I2.Loc.ScriptLocalization.Get("[InDevelopmentMessage]"));
	}
	
    public void OnPlusHeartsButtonClick()
	{
        int lifes = GameData.instance.GetLifesCount();
		
		// Zero or fewer lives selects the no-lives header; any other count selects the lives-count
		// header.
		Window.Show(lifes <= 0 ? I2.Loc.ScriptLocalization.Get("[NoLivesWindowHeader]") : I2.Loc.ScriptLocalization.Get("[LivesCountWindowHeader]"), lifesContent, true);
	}

	void OnPlusGoldsButtonClick()
	{
        // The purchase dialog opens when payments are initialized or when running in the Windows
        // editor. Otherwise an unauthenticated player is asked to log in, and an authenticated one
        // is told payments are not initialized.
        if (PaymentsController.IsInited || Application.platform == RuntimePlatform.WindowsEditor)
        {
            GameObject go = Instantiate(Resources.Load<GameObject>("UI/BuyCrystalsDialog"));
            go.GetComponent<WindowBase>().Show(() =>
            {
                // Passed to Show as a callback that refreshes the meter and stars.
                RefreshValues();
            });
        }
        else if(!Loader.authenticatedSuccess)
        {
            Window.ShowMessage(I2.Loc.ScriptLocalization.Get("[ErrorHeader]"), I2.Loc.ScriptLocalization.Get("[NeedToLoginToGooglePlayMessage]"));
        }
        else
        {
            Window.ShowMessage(I2.Loc.ScriptLocalization.Get("[ErrorHeader]"), I2.Loc.ScriptLocalization.Get("[PaymentsNotInitilalizedMessage]"));
        }
	}
	
	void OnAchievementsButtonClick()
	{
        Window.Show(I2.Loc.ScriptLocalization.Get("Achievements/[AchievementsWindowHeader]"), achievementsContent, true);
    }

	void RefreshAchievementsButton(object obj)
	{
        // Shows the number of unclaimed bonuses when above zero and hides the badge otherwise.
        int count = AchievementData.GetCountNotReceivedBonuses();

        if (count > 0)
        {
            notReceivedBonusesObj.SetActive(true);
            notReceivedBonusesText.text = count.ToString();
        }
        else
        {
            notReceivedBonusesObj.SetActive(false);
        }
	}

	void OnFriendsButtonClick()
	{
		Window.ShowMessage(I2.Loc.ScriptLocalization.Get("[WarningHeader]"), I2.Loc.ScriptLocalization.Get("[InDevelopmentMessage]"));
	}

	void OnSettingsButtonClick()
	{
        Window.Show(I2.Loc.ScriptLocalization.Get("[SettingsWindowHeader]"), settingsContent, true);
	}

	void OnGlorymeterBarClick()
	{
		Window.Show(I2.Loc.ScriptLocalization.Get("[GlorymeterWindowHeader]"), glorymeterContent, true);
	}

    void OnLaserToggleClicked(bool value)
    {
        // Creates the laser on first use, copying the prefab's position into localPosition. It
        // subscribes OnHideLaser so the laser hiding itself turns the toggle off.
        if (laserScript == null && laserPrefab != null)
        {
            GameObject go = Instantiate(laserPrefab, laserParentTransform);
            go.transform.localPosition = laserPrefab.transform.position;

            laserScript = go.GetComponent<LaserToy>();

            if (laserScript == null)
            {
                Debug.LogWarning("Laser script is not found.");
            }
            else
            {
                laserScript.onHideLaser += OnHideLaser;
            }
        }

        if (laserScript)
        {
            laserScript.Activate(value);
        }

        CanvasGroup cg = laserToggle.GetComponent<CanvasGroup>();

        if(cg)
        {
            // Full opacity when on, dimmed to 0.65 when off.
            cg.alpha = value ? 1.0f : 0.65f;
        }
    }

    void OnGetFreeCrystalsButtonClicked()
    {
        // Choosing to watch closes the box and hides the button if an ad was shown or no mediation
        // instance exists. If ShowRewardedAds returns false, the button stays visible.
        SimpleMessageBox.Create(string.Empty, I2.Loc.ScriptLocalization.Get("[GetFreeCrystalsMessage]"),
            I2.Loc.ScriptLocalization.Get("[WatchAdsButton]"),
            (msg) =>
            {
                msg.Close();

                if (AdsMediationBehaviour.Instance)
                {
                    bool adsIsShown = AdsMediationBehaviour.Instance.ShowRewardedAds();

                    getFreeCrystalsButton.gameObject.SetActive(!adsIsShown);
                }
                else
                {
                    getFreeCrystalsButton.gameObject.SetActive(false);
                }
            }, 
            I2.Loc.ScriptLocalization.Get("[WatchAdsLaterButton]"),
            (msg) =>
            {
                msg.Close();
            });
    }

    public void OnPointerEnterLaserToggleButton()
    {
        pointerOverLaserToggleButton = true;
    }

    public void OnPointerExitLaserToggleButton()
    {
        pointerOverLaserToggleButton = false;
    }

    void OnHideLaser()
    {
        if (laserToggle)
        {
            // Setting isOn fires onValueChanged, so OnLaserToggleClicked(false) deactivates the
            // laser and dims the toggle.
            laserToggle.isOn = false;
        }
    }

    public void HideMenu()
    {
        GetComponent<Animator>().CrossFade("MainMenuHide", 0.1f);
    }

    public void Update()
    {
        if (GameData.instance != null && GameData.instance.initialized)
        {
            // Starts an animation only when the shown value differs and none is running. Because
            // the coroutine rereads the target, a single run follows later changes.
            if (curSilverMoneyValue != GameData.instance.silverMoney && refreshSilverCo == null)
            {
                refreshSilverCo = StartCoroutine(RefreshMoney());
            }

            if (curCrystalsValue != GameData.instance.goldMoney && refreshCrystalsCo == null)
            {
                refreshCrystalsCo = StartCoroutine(RefreshCrystals());
            }

            // Play time accumulates every frame while data is initialized, whether or not a window
            // is open.
            GameData.instance.totalPlayTime += Time.deltaTime;  
            lifesText.text = GameData.instance.GetLifesCount().ToString();

            DateTime dt = DateTime.UtcNow;
            // Time left until lives are full; a positive span shows mm:ss, with minutes taken mod
            // 30. For 45 min 5 s left, 45 % 30 = 15, shown as "15:05".
            TimeSpan ts = GameData.instance.fullLifeTime.Subtract(dt);

            if(ts.TotalSeconds > 0)
            {
                nextLifeText.text = (ts.Minutes % 30).ToString("00") + ":" + ts.Seconds.ToString("00");
            }
            else
            {
                nextLifeText.text = string.Empty;
            }

            // Calls the refresh with zero delay. The coroutine then runs its body at once inside
            // StartCoroutine and clears waitAdsIniting in the same frame.
            if (waitAdsIniting && AdsMediationBehaviour.Instance != null && AdsMediationBehaviour.Instance.IsAnyAdPartnershipAvailable())
            {
                RefreshGetFreeCrystalsButton(0f);
            }
        }
    }

    /// <summary>
    /// Optionally waits, then recomputes waitAdsIniting. The button is shown only when a
    /// partnership is available and CanShowRewardedAds is true.
    /// </summary>
    IEnumerator RefreshGetFreeCrystalsButtonCo(float delay = 0f)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        waitAdsIniting = !AdsMediationBehaviour.Instance.IsAnyAdPartnershipAvailable();

        if (AdsMediationBehaviour.Instance != null && !waitAdsIniting)
        {
            bool canShowAds = AdsMediationBehaviour.Instance.CanShowRewardedAds();
            
            getFreeCrystalsButton.gameObject.SetActive(canShowAds);

            Debug.Log("Can show adds: " + canShowAds);
        }
        else
        {
            getFreeCrystalsButton.gameObject.SetActive(false);
        }

        // Clears the handle so the next refresh does not stop a finished coroutine.
        refreshGetFreeCrystalsButtonCo = null;

        yield return null;
    }

    /// <summary>
    /// Stops any pending refresh so only the latest delay counts. A float payload is the delay
    /// (Update passes 0f); otherwise DelayBetweenAds is used, so after OnAdsShown the button
    /// reappears only after that delay. With no mediation instance the delay stays 0.
    /// </summary>
    void RefreshGetFreeCrystalsButton(object obj)
    {
        Debug.Log("Refresh Get Free Crystals Button");

        if (refreshGetFreeCrystalsButtonCo != null)
        {
            StopCoroutine(refreshGetFreeCrystalsButtonCo);
        }

        float delay = 0f;

        if (obj != null && obj is float)
        {
            delay = (float)obj;
        }
        else if (AdsMediationBehaviour.Instance != null)
        {
            delay = AdsMediationBehaviour.Instance.DelayBetweenAds;
        }

        refreshGetFreeCrystalsButtonCo = StartCoroutine(RefreshGetFreeCrystalsButtonCo(delay));
    }

    void RefreshLaserToggle(object obj)
    {
        // One-shot: the receiver removes itself on the first purchase and reveals the toggle.
        SimpleEvents.UnregisterEventReceiver("OnPetBought", this);

        if (laserToggle)
        {
            laserToggle.gameObject.SetActive(true);
        }
    }

    public static void ShowCrystalsReceivedWindow(int crystalsAmount)
    {
        // Static, so it can be called without a menu instance. It shows the Resources prefab with
        // an empty header and sets the count on its CrystalsReceivedUI child when both the window
        // and the component are found.
        GameObject window = Resources.Load<GameObject>("CrystalsReceived");

        GameObject go = Window.Show(string.Empty, window, false);

        if (go != null && window != null)
        {
            CrystalsReceivedUI cr = go.GetComponentInChildren<CrystalsReceivedUI>();

            if(cr)
            {
                cr.SetCrystalsReceivedCount(crystalsAmount);
            }
        }
    }
}
