using System;
using UnityEngine;

/// <summary>
/// The laser pointer toy. While it is on and the player holds the pointer down, its dot sits on
/// the floor under the pointer and pets chase it ("OnLaserUsed" with the dot's world position).
/// Left unused for hideAfter seconds it switches itself off.
/// </summary>
public class LaserToy : MonoBehaviour
{
    public Action onHideLaser;
    public GameObject dot;
    public float hideAfter = 10f;

    float idleTime;

    public void Activate(bool value)
    {
        idleTime = 0f;
        dot.SetActive(false);
        gameObject.SetActive(value);
    }

    void Update()
    {
        bool overToggle = MainMenuController.instance && MainMenuController.instance.pointerOverLaserToggleButton;
        if (Input.GetMouseButton(0) && !overToggle)
        {
            idleTime = 0f;
            Vector3 position = ScreenToFloor(Input.mousePosition);
            dot.SetActive(true);
            dot.transform.position = position;
            SimpleEvents.Raise("OnLaserUsed", position);
            return;
        }
        dot.SetActive(false);
        idleTime += Time.deltaTime;
        if (idleTime >= hideAfter)
        {
            Activate(false);
            if (onHideLaser != null)
            {
                onHideLaser();
            }
        }
    }

    /// <summary>
    /// The orthographic camera maps the floor plane to the screen linearly, so three floor points
    /// give the inverse: the pointer's x and depth on the floor.
    /// </summary>
    Vector3 ScreenToFloor(Vector3 screen)
    {
        RoomItemManager room = RoomItemManager.instance;
        Vector3 o = Camera.main.WorldToScreenPoint(room.GetFloorPosition(0f, 0f));
        Vector3 a = Camera.main.WorldToScreenPoint(room.GetFloorPosition(1f, 0f)) - o;
        Vector3 b = Camera.main.WorldToScreenPoint(room.GetFloorPosition(0f, 1f)) - o;
        float det = a.x * b.y - a.y * b.x;
        float x = ((screen.x - o.x) * b.y - (screen.y - o.y) * b.x) / det;
        float depth = ((screen.y - o.y) * a.x - (screen.x - o.x) * a.y) / det;
        return room.GetFloorPosition(x, Mathf.Clamp01(depth));
    }
}
