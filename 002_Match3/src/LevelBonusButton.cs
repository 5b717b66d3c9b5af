/*
 * Pre-level slot for one bonus type. UpdateView picks one of three states: locked when the bonus
 * isn't active, an add button when none are owned, or the owned count, which is swapped for the
 * used mark when _used is set. A click with stock toggles _used. A click with none opens a
 * purchase dialog loaded from Resources, and that dialog's callback refreshes the view so a bought
 * bonus shows its new count.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Match3;

public class LevelBonusButton : MonoBehaviour
{
    public GameObject bonusLocked;
    public LevelBonusType bonusID;
    public GameObject bonusButton;
    public GameObject countParent;
    public Text countText;
    public Image bonusUsed;
    public GameObject addButton;
    internal bool _used;

    public void Awake()
    {
        bonusButton.GetComponent<Button>().onClick.AddListener(OnButtonClick);
    }

    private void OnButtonClick()
    {
        int count = GameData.instance.GetBonusCount(bonusID);
        // _used flips only while the count is above zero; toggling it spends nothing here.
        if (count > 0)
            _used = !_used;
        else
        {
            BuyBonusWindow bbw = Instantiate(Resources.Load<GameObject>("UI/BuyBonusDialog")).GetComponent<BuyBonusWindow>();
            bbw.Init(bonusID);
            bbw.Show(()=>
                     {
                         UpdateView();
                     });
        }
        
        // Refreshes at once as well, before any purchase completes.
        UpdateView();
    }

    public void OnEnable()
    {
        UpdateView();
    }
    
    public void UpdateView()
    {
        Debug.Log("Bonus " + bonusID + " UpdateView");
        if (GameData.instance.IsBonusActive(bonusID))
        {
            bonusButton.SetActive(true);
            bonusLocked.SetActive(false);
            int count = GameData.instance.GetBonusCount(bonusID);
            if (count > 0)
            {
                countParent.SetActive(true);
                addButton.SetActive(false);
                countText.text = count + "";
                bonusUsed.gameObject.SetActive(_used);
                countText.gameObject.SetActive(!_used);
            }
            else
            {
                countParent.SetActive(false);
                addButton.SetActive(true);
            }
        }
        else
        {
            bonusLocked.SetActive(true);
            bonusButton.SetActive(false);
        }
    }
}
