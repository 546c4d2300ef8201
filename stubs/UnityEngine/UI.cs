// Stand-in for Unity's UI (UnityEngine.UI), events (UnityEngine.Events) and pointer events
// (UnityEngine.EventSystems): components that hold what a person would see (texts, colours, images)
// and the click and value-changed events that the host's input raises.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke() => listeners.ToArray().ForEach(l => l());
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg) => listeners.ToArray().ForEach(l => l(arg));
    }

    internal static class ArrayExtensions
    {
        internal static void ForEach<T>(this T[] items, Action<T> action) => Array.ForEach(items, action);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        /// <summary>
        /// Gives null when the object has a plain Transform, whereas Unity adds a RectTransform to
        /// any object with a Graphic.
        /// </summary>
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255),
            highlightedColor = new Color32(245, 245, 245, 255),
            pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255),
            disabledColor = new Color32(200, 200, 200, 128),
            colorMultiplier = 1,
            fadeDuration = 0.1f
        };
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic;

        public Image image
        {
            // Falls back to the object's own Image when targetGraphic is not an Image. Unity's
            // getter returns only targetGraphic as Image, which gives null in that case.
            get => targetGraphic as Image ?? GetComponent<Image>();
            set => targetGraphic = value;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>What a click does (the host's input): the listeners run when the button is usable.</summary>
        public void Press()
        {
            if (isActiveAndEnabled && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string value = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public OnChangeEvent onEndEdit = new OnChangeEvent();
        public Text textComponent;

        public string text
        {
            get => value;
            set
            {
                var changed = this.value != (value ?? "");
                this.value = value ?? "";
                if (textComponent != null)
                {
                    textComponent.text = this.value;
                }
                if (changed)
                {
                    onValueChanged.Invoke(this.value);
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public GameObject pointerEnter;
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class UIBehaviour : MonoBehaviour
    {
    }
}
