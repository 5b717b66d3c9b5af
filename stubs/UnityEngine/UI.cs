// Stand-in for the Unity engine: UI components (they hold values and events; nothing is drawn).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    // Only the alpha is kept; nothing is drawn.
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        private string m_Text = "";

        // null is kept as an empty string, as in Unity.
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public bool IsInteractable() { return interactable; }

        // Unity's UIBehaviour.IsActive: enabled on an object active in the hierarchy.
        protected bool IsActive() { return enabled && gameObject.activeInHierarchy; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        // The host's click: as in Unity, an inactive or non-interactable button ignores it.
        public void OnPointerClick()
        {
            if (IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        private ToggleGroup m_Group;

        private bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                SetToggleGroup(value);
                m_Group = value;
            }
        }

        // Setting fires onValueChanged when the value changes. In a group, turning on switches
        // the others off, and the last one on stays on.
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                if (m_Group != null && IsActive() && (m_IsOn || !m_Group.AnyTogglesOn()))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        // The host's click: flips the toggle when it is active and interactable.
        public void OnPointerClick()
        {
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }

        void OnEnable() { SetToggleGroup(m_Group); }
        void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }

        void SetToggleGroup(ToggleGroup newGroup)
        {
            if (m_Group != null)
                m_Group.UnregisterToggle(this);
            if (newGroup == null || !IsActive())
                return;
            newGroup.RegisterToggle(this);
            if (m_IsOn)
                newGroup.NotifyToggleOn(this);
        }
    }

    // Holds the active toggles that name it as their group.
    public class ToggleGroup : MonoBehaviour
    {
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
                m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        public bool AnyTogglesOn() { return m_Toggles.Exists(t => t.isOn); }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in m_Toggles.ToArray())
                if (t != toggle)
                    t.isOn = false;
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = "";

        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        // Setting a different text fires onValueChanged, as in Unity; onEndEdit waits for the
        // edit to end.
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value)
                    return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        // Ends the host's edit: fires onEndEdit with the text, when active and interactable.
        public void DeactivateInputField()
        {
            if (IsActive() && IsInteractable())
                onEndEdit.Invoke(m_Text);
        }
    }

    public class Slider : Selectable
    {
        private float m_Value;

        // Kept within Unity's default range, [0, 1].
        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }
    }

    // Layout and scrolling components: plain components, no layout is computed.
    public class ScrollRect : MonoBehaviour { }
    public class CanvasScaler : MonoBehaviour { }
    public class ContentSizeFitter : MonoBehaviour { }
    public class GridLayoutGroup : MonoBehaviour { }
    public class VerticalLayoutGroup : MonoBehaviour { }
}
