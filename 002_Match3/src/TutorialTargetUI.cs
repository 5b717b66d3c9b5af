/*
 * Tutorial step that points the arrow at a UI element and controls which UI objects are shown over
 * the fade. SetArrowPosition measures the anchor's and the arrow's world rectangles and then
 * offsets the arrow from the anchor's pivot. ShowFadedElements activates or deactivates the listed
 * transforms directly.
 */
using UnityEngine;

[System.Serializable]
public class TutorialTargetUI : TutorialBase {

    public Transform arrowTargetTransform;
    public Transform[] dontFadeMaskTranforms;

    public override void SetArrowPosition(GameObject arrow) {
        RectTransform anchorRect = arrowTargetTransform.gameObject.GetComponent<RectTransform>();

        //Get corners in world
        Vector3[] lCorners = new Vector3[4];
        anchorRect.GetWorldCorners(lCorners);
        // Corner 0 is bottom-left and corner 2 is top-right, so these differences give the world
        // width and height.
        float lWidth = lCorners[2].x - lCorners[0].x;
        float lHeight = lCorners[2].y - lCorners[0].y;

        RectTransform rt = arrow.GetComponent<RectTransform>();
        rt.GetWorldCorners(lCorners);

        float lArrowWidth = lCorners[2].x - lCorners[0].x;
        float lArrowHeight = lCorners[2].y - lCorners[0].y;

        Vector3 lPosition = anchorRect.position;
        Vector3 lRotation = arrow.transform.localRotation.eulerAngles;

        switch (arrowAlignment) {
            case TutorialArrowAlignment.Left:
                // Offsets by half the anchor's size plus half the arrow's height, because the
                // arrow is rotated to face the anchor. Unlike the cell version, z is not reset.
                lPosition.x -= (lWidth / 2) + (lArrowHeight / 2);
                lRotation.z += 90;
                break;
            case TutorialArrowAlignment.Right:
                lPosition.x += (lWidth / 2) + (lArrowHeight / 2);
                lRotation.z -= 90;
                break;
            case TutorialArrowAlignment.Bottom:
                lPosition.y -= (lHeight / 2) + (lArrowHeight / 2);
                lRotation.z += 180;
                break;
            case TutorialArrowAlignment.Top:
                lPosition.y += (lHeight / 2) + (lArrowHeight / 2);
                break;

        }

        arrow.transform.position = lPosition;
        arrow.transform.eulerAngles = lRotation;
    }

    public override void ShowFadedElements(bool show) {
        for (int i = 0; i < dontFadeMaskTranforms.Length; i++) {
            dontFadeMaskTranforms[i].gameObject.SetActive(show);
        }
    }
}
