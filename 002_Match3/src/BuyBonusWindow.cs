/*
 * Dialog that sells one level bonus for crystals. Init stores the bonus type, shows only the item
 * views for that type and writes its cost; a buy click then charges goldMoney. If the balance
 * covers the cost, the spend is counted, the bonus granted and the data saved before the window
 * closes; otherwise the crystal purchase dialog opens. Init must run before any click, because the
 * cost is looked up from the stored type. Closing destroys the window object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BuyBonusWindow : WindowBase
{
    [Serializable]
    public class BonusItem
    {
        public LevelBonusType type;
        public GameObject view;
    }

    public List<BonusItem> items = new List<BonusItem>();
    public Button buyButton;
    public Text costText;

    private LevelBonusType _bonusType;

    public override void Awake()
    {
        base.Awake();
        buyButton.onClick.AddListener(OnBuyClick);
    }

    private void OnBuyClick()
    {
        int cost = GameData.instance.GetBonusCost(_bonusType);
        // Equality passes, so a cost of 10 with exactly 10 in the balance buys the bonus and
        // leaves 0.
        if (cost <= GameData.instance.goldMoney)
        {
            GameData.instance.goldMoney -= cost;
            GameData.instance.IncrementCounter("CRYSTALS_SPENT", cost);
            GameData.instance.IncrementBonus(_bonusType, cost, 2);
            GameData.instance.Save();
            Close();
        }
        else
        {
            PaymentsController.Instance.ShowBuyCrystalsDialog();
        }
    }

    public void Init(LevelBonusType bonusType)
    {
        _bonusType = bonusType;
        foreach (var b in items)
            b.view.SetActive(bonusType == b.type);
        costText.text = GameData.instance.GetBonusCost(bonusType) + "";
    }

    public override void WindowClosed()
    {
        base.WindowClosed();
        
        Debug.Log("BuyBonusWindow.WindowClosed");
        
        Destroy(gameObject);
    }

    public override void WindowOpened()
    {
        base.WindowOpened();
        
        Debug.Log("BuyBonusWindow.WindowOpened");
    }
}
