using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Content of the "CrystalsReceived" window: shows how many crystals were received.
/// </summary>
public class CrystalsReceivedUI : MonoBehaviour
{
    public Text countText;

    public void SetCrystalsReceivedCount(int count)
    {
        countText.text = "+" + count;
    }
}
