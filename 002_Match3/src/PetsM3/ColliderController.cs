/*
 * In LateUpdate, after other updates have moved things, the object optionally copies the main
 * camera's rotation so it faces the view. It also resizes its BoxCollider2D to the linked
 * renderer's bounds, converted to local units. Both steps repeat every frame, so the collider
 * follows sprite or scale changes.
 */
using UnityEngine;

namespace PetsM3
{
    public class ColliderController : MonoBehaviour
    {
        public Renderer rend;
        public MonoBehaviour owner;
        public bool changeRotation = true;

        private Transform thisTransform;
        private BoxCollider2D thisBoxCollider2D;

        private Vector2 boxCollider2DSize = Vector2.zero;
        
        private void Awake()
        {
            thisTransform = transform;
            thisBoxCollider2D = GetComponent<BoxCollider2D>();
        }

        private void LateUpdate()
        {
            if (changeRotation)
            {
                thisTransform.rotation = Camera.main.transform.rotation;
            }

            if (rend != null && thisBoxCollider2D != null)
            {
                // Bounds are in world space, so they are divided by the renderer's lossy scale;
                // for example, a bounds width of 4 at scale 2 gives a collider width of 2.
                boxCollider2DSize.x = rend.bounds.size.x / rend.transform.lossyScale.x;
                boxCollider2DSize.y = rend.bounds.size.y / rend.transform.lossyScale.y;
                thisBoxCollider2D.size = boxCollider2DSize;
            }
        }
    }
}
