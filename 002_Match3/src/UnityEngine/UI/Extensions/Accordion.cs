namespace UnityEngine.UI.Extensions {
    /// <summary>
    /// Holds only the accordion's transition settings. Unity adds the required layout, fitter and
    /// toggle group components automatically.
    /// </summary>
    [RequireComponent(typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(ToggleGroup))]
    [AddComponentMenu("UI/Extensions/Accordion/Accordion Group")]
    public class Accordion : MonoBehaviour {

        [SerializeField]
        private Transition m_Transition = Transition.Instant;

        /// <summary>
        /// Defaults to 0.3. The setter accepts any value, including zero or a negative one.
        /// </summary>
        [SerializeField]
        private float m_TransitionDuration = 0.3f;

        /// <summary>
        /// Gets or sets the transition.
        /// </summary>
        /// <value>The transition.</value>
        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        /// <summary>
        /// Gets or sets the transition duration.
        /// </summary>
        public float transitionDuration
        {
            get { return m_TransitionDuration; }
            set { m_TransitionDuration = value; }
        }

        /// <summary>
        /// Determines the transition type for the Accordion.
        /// </summary>
        public enum Transition
        {
            Instant,
            Tween
        }
    }
}
