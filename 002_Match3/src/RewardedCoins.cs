/*
 * Shows a floating "+N" coin popup above a world object, credits the coins and then removes the
 * popup. Show loads the prefab, puts it under the main menu and calls Init, which sets the label
 * and places the popup on screen. The first Update after Init adds the coins to silver money and
 * the MONEY counter, refreshes the menu and starts the delayed destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RewardedCoins : MonoBehaviour
{
    public Text counsAmountText;
    private int coinsAmount;

    private Transform targetTransform;
    private Renderer targetRenderer;
    private RectTransform rectTransform;
    private bool isInited;

    private bool isRunning;

    public float destroyDelay = 1.5f;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        // Nothing happens until Init has run, and isRunning makes each popup credit its coins only
        // once.
        if (!isInited || isRunning)
            return;


        isRunning = true;
        GameData.instance.silverMoney += coinsAmount;

        GameData.instance.IncrementCounter("MONEY", coinsAmount);
        

                if (MainMenuController.instance)
        {
            MainMenuController.instance.RefreshValues();
        }

        StartCoroutine(DestroySelf(destroyDelay));
    }

    IEnumerator DestroySelf(float delay)
    {
        yield return new WaitForSeconds(delay);
        Destroy(gameObject);
    }

    public void Init(Transform target, int amount)
    {
        // Negative amounts become 0, so -5 gives 0, while zero and positive amounts pass
        // unchanged.
        coinsAmount = Mathf.Clamp(amount, 0, amount);

        if (counsAmountText != null)
        {
            counsAmountText.text = "+" + coinsAmount.ToString() ;
        }

        targetTransform = target;
        targetRenderer = target.GetComponentInChildren<Renderer>();
        // The position is set only here, so the popup does not follow the target if it moves
        // later.
        UpdatePosition();
        isInited = true;
    }

    void UpdatePosition()
    {
        if (targetRenderer == null)
        {
            Debug.LogWarning("[RewardedCoins] Renderer is null.");
            return;
        }
        // The point is one renderer height above the target's position, and viewport x and y run
        // from 0 to 1 across the screen.
        Vector3 viewportPosition = Camera.main.WorldToViewportPoint(targetTransform.position + Vector3.up * targetRenderer.bounds.size.y);

        RectTransform canvasRectTransform = GetComponentInParent<CanvasScaler>().GetComponent<RectTransform>();
        Vector2 sizeDelta = canvasRectTransform.sizeDelta;

        // This scales viewport values to canvas units, so (0.5, 0.25) on a 1080x1920 canvas gives
        // (540, 480).
        viewportPosition.x *= sizeDelta.x;
        viewportPosition.y *= sizeDelta.y;
        rectTransform.anchoredPosition = new Vector2(viewportPosition.x, viewportPosition.y);
    }

    public static void Show(Transform target, int rewardAmount)
    {
        GameObject instance = Instantiate(Resources.Load<GameObject>("RewardedCoins"));
        instance.transform.SetParent(MainMenuController.instance.transform);
        // As the last sibling, the popup draws over the menu's other children.
        instance.transform.SetAsLastSibling();
        instance.transform.localScale = Vector3.one;
        RewardedCoins rewardedCoins = instance.GetComponent<RewardedCoins>();
        rewardedCoins.Init(target, rewardAmount);
    }
}
