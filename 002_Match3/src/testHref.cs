using UnityEngine;
using UnityEngine.UI.Extensions;

public class testHref : MonoBehaviour {

    public TextPic textPic;

	// Use this for initialization
    void Awake()
    {
        // Awake runs before OnEnable, so the component is found before the subscription. This
        // replaces any value set in the inspector.
        textPic = GetComponent<TextPic>();
	}

    void OnEnable()
    {
        // Subscribe to the event containing information of the hyperlink which I clicked.
        textPic.onHrefClick.AddListener(OnHrefClick);
    }

    /// <summary>
    /// Removing the listener on disable stops duplicate handlers from piling up after the object is
    /// re-enabled.
    /// </summary>
    void OnDisable()
    {
        // UnSubscribe from the event.
        textPic.onHrefClick.RemoveListener(OnHrefClick);
    }

    // Handling logic when a href element clicked.
    void OnHrefClick(string hrefName)
    {
        Debug.Log("Click on the " + hrefName);
    }
}
