// Stand-in of the Unity engine's UI (Canvas, Graphic, Text, Image, Selectable, Button, InputField, Scrollbar), written from the game's calls.
// Nothing is drawn and no pointer exists: the components keep their values, and the host presses a
// Button through OnSubmit as the event system would.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    /// <summary>The event the event system hands to a UI element; it carries nothing here.</summary>
    public class BaseEventData { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        string shown = string.Empty;

        /// <summary>Null is kept as an empty string, as in the engine.</summary>
        public string text
        {
            get => shown;
            set => shown = value ?? string.Empty;
        }
    }

    public class Image : Graphic { }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>The submit the event system sends: runs onClick when the button is active,
        /// enabled and interactable, as the engine does.</summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        string typed = string.Empty;

        /// <summary>Null is kept as an empty string, as in the engine.</summary>
        public string text
        {
            get => typed;
            set => typed = value ?? string.Empty;
        }
    }

    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float> { }

        float scrollValue, handleSize = 0.2f;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        /// <summary>A change runs onValueChanged, as in the engine.</summary>
        public float value
        {
            get => scrollValue;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped == scrollValue) return;
                scrollValue = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public float size
        {
            get => handleSize;
            set => handleSize = Mathf.Clamp01(value);
        }
    }
}
