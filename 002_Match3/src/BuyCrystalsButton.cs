/*
 * Store button for one in-app product. It shows a placeholder price, replaces it once the payments
 * controller is ready and returns a non-empty price, and keeps the button interactable only while
 * payments are initialized. A click after the price is known closes the parent window and starts
 * the purchase; before that it shows an error whose text depends on whether sign-in succeeded.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class BuyCrystalsButton : MonoBehaviour
{
    public string inAppID;
    public Text count;
    public Text price;
    private Button _button;
    private bool isInited;

    public void Start()
    {
        _button = GetComponent<Button>();
        _button.onClick.AddListener(OnButtonClick);
        _button.interactable = PaymentsController.IsInited;
        price.text = "---";
        // IDs containing "android.test." get a fixed price text and count as ready without asking
        // the store.
        if (inAppID.Contains("android.test."))
        {
            price.text = "0.99 $";
            isInited = true;
        }
    }

    void Update()
    {
        // Polls every frame until a price arrives; an empty price keeps the placeholder and
        // retries next frame.
        if(!isInited && PaymentsController.IsInited)
        {
            string _price = PaymentsController.Instance.GetItemPriceStr(inAppID);
            if (!string.IsNullOrEmpty(_price))
            {
                price.text = _price;
                isInited = true;
            }
        }
    }

    private void FixedUpdate()
    {
        _button.interactable = PaymentsController.IsInited;
    }

    void OnButtonClick()
    {
        if (isInited)
        {
            // The enclosing window closes before the purchase call.
            GetComponentInParent<WindowBase>().Close();
            PaymentsController.Instance.PurchaseItem(inAppID);
        }
        else
        {
            if(!Loader.authenticatedSuccess)
                Window.ShowMessage(ScriptLocalization.Get("[ErrorHeader]"), ScriptLocalization.Get("[NeedToLoginToGooglePlayMessage]"));
            else
                Window.ShowMessage(ScriptLocalization.Get("[ErrorHeader]"), ScriptLocalization.Get("[PaymentsNotInitilalizedMessage]"));
        }
    }
}
