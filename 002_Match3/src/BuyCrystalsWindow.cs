/*
 * Crystal shop window that can also grant crystals for watching an ad. The free-crystals panel is
 * wired to ShowAdClick, hidden in Awake and revealed by a coroutine once ads are initialized and
 * ready. The ad's result callback adds 5 crystals only when the ad finished. Closing destroys the
 * window.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class BuyCrystalsWindow : WindowBase
{
    public GameObject getCrystalsFree;

    public override void Awake()
    {
        base.Awake();
        if (getCrystalsFree)
        {
            var btn = getCrystalsFree.GetComponentInChildren<Button>();
            if (btn)
            {
                btn.onClick.AddListener(ShowAdClick);
            }
        }

        // Stays hidden until an ad is ready.
        if (getCrystalsFree)
        {
            getCrystalsFree.SetActive(false);
            StartCoroutine(EnableAdsButton());
        }
    }

    IEnumerator EnableAdsButton()
    {
        // Checks every half second; if ads never become ready, the panel stays hidden while the
        // window is open.
        while (!Advertisement.isInitialized || !Advertisement.IsReady())
        {
            yield return new WaitForSeconds(0.5f);
        }
        getCrystalsFree.SetActive(true);
    }
    
    public override void WindowClosed()
    {
        base.WindowClosed();
        
        Debug.Log("BuyCrystalsWindow.WindowClosed");
        
        Destroy(gameObject);
    }

    public override void WindowOpened()
    {
        base.WindowOpened();
        
        Debug.Log("BuyCrystalsWindow.WindowOpened");
    }

    public void ShowAdClick()
    {
        var options = new ShowOptions();
        options.resultCallback = OnAdShowResult;
        Advertisement.Show(options);
    }

    void OnAdShowResult(ShowResult result)
    {
        // Skipped or failed results grant nothing.
        if (result == ShowResult.Finished)
        {
            GameData.instance.AddCrystals(5);
        }
    }
}
