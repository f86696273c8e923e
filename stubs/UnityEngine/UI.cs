/*
 * Stand-in for Unity's UI, events and event system (not Unity itself, nothing is drawn): canvases
 * with sorting, graphics, text with a width measure (a character is half the font size wide, times
 * the scale factor), images, buttons, sliders that clamp and round and report changes, input
 * fields, toggles, Unity's events and the drag handler interfaces. On an overlay canvas a screen
 * point is the world point, so the game's root canvas sits at the screen's centre.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>A canvas; the nearest one above a graphic draws it, sorted by sortingOrder when
    /// it overrides its parent's sorting.</summary>
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1;

        /// <summary>The outermost canvas above this one, or this one.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas[] canvases = GetComponentsInParent<Canvas>(true);
                return canvases[canvases.Length - 1];
            }
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    /// <summary>What a text is measured with.</summary>
    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public float scaleFactor;
    }

    /// <summary>Measures text: each character is half the font size wide, times the scale factor.</summary>
    public sealed class TextGenerator
    {
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
            => (str ?? "").Length * settings.fontSize * 0.5f * settings.scaleFactor;
    }

    /// <summary>Turns screen points into the canvas's world space.</summary>
    public static class RectTransformUtility
    {
        /// <summary>On an overlay canvas (no camera) the world point is the screen point.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Base of the events; listeners are kept in the order added.</summary>
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new();
        protected void Add(Delegate listener) => listeners.Add(listener);
        protected void Remove(Delegate listener) => listeners.Remove(listener);
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    /// <summary>A pointer event: where the pointer is, in screen pixels.</summary>
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas.</summary>
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    /// <summary>A text label, measured by the stand-in's text generator.</summary>
    public class Text : Graphic
    {
        private static readonly TextGenerator generator = new();
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public TextGenerator cachedTextGeneratorForLayout => generator;

        /// <summary>The settings the text is drawn with: its font size and its canvas's scale.</summary>
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new()
        {
            font = font,
            fontSize = fontSize,
            scaleFactor = GetComponentInParent<Canvas>(true)?.rootCanvas.scaleFactor ?? 1
        };
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    /// <summary>A control that can be made non-interactable.</summary>
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();
    }

    /// <summary>An on/off switch.</summary>
    public class Toggle : Selectable { }

    /// <summary>A slider: its value is clamped to its range, rounded when whole numbers only,
    /// and every change is reported to onValueChanged.</summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        private float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new();

        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>A text box. Typing happens between ActivateInputField and DeactivateInputField,
    /// which ends the edit and reports it to onEndEdit.</summary>
    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber, DecimalNumber }
        public class EndEditEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        private string current = "";
        public Text textComponent { get; set; }
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public EndEditEvent onEndEdit { get; set; } = new();
        public OnChangeEvent onValueChanged { get; set; } = new();

        /// <summary>The typed text, cut to the character limit; the shown text follows it.</summary>
        public string text
        {
            get => current;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (value == current) return;
                current = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => isFocused = true;

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(current);
        }
    }

    /// <summary>Lets the controls under a canvas take clicks.</summary>
    public class GraphicRaycaster : MonoBehaviour { }
}
