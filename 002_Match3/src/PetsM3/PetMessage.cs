using UnityEngine;
using UnityEngine.UI;
using PetsM3.UI;

namespace PetsM3
{
    /// <summary>
    /// A speech bubble on the canvas above a pet. It follows the pet and removes itself when its
    /// time is over.
    /// </summary>
    public class PetMessage : MonoBehaviour
    {
        public Text text;
        /// <summary>
        /// World offset from the pet to the bubble.
        /// </summary>
        public Vector3 offset = new Vector3(0f, 2f, 0f);

        Transform target;
        float timeLeft;

        /// <summary>
        /// Shows text over target and returns how long it stays, in seconds: longer lines stay longer.
        /// </summary>
        public static float Show(Transform target, string text, out PetMessage message)
        {
            float duration = Mathf.Max(2f, text.Length * 0.07f);
            message = Create<PetMessage>("UI/PetMessage", target, duration);
            message.text.text = text;
            return duration;
        }

        protected static T Create<T>(string path, Transform target, float duration) where T : PetMessage
        {
            GameObject go = Instantiate(Resources.Load<GameObject>(path));
            go.transform.SetParent(Main.controller.canvas.transform, false);
            T message = go.GetComponent<T>();
            message.target = target;
            message.timeLeft = duration;
            message.Follow();
            return message;
        }

        public void Hide()
        {
            Destroy(gameObject);
        }

        void Follow()
        {
            transform.position = Camera.main.WorldToScreenPoint(target.position + offset);
        }

        void LateUpdate()
        {
            timeLeft -= Time.deltaTime;
            if (!target || timeLeft <= 0f)
            {
                Hide();
                return;
            }
            Follow();
        }
    }
}
