// Stands in for the engine's UI and event types: Graphic, Text, Image, Selectable, Button, InputField, Toggle, ToggleGroup, UnityAction, UnityEvent.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        /// <summary>
        /// A rough estimate of half the font size per character, so "abcd" at size 14 gives 28,
        /// unlike Unity, which measures the actual glyphs of the font.
        /// </summary>
        public float preferredWidth => text.Length * fontSize / 2f;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Sprite overrideSprite;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Image image => GetComponent<Image>();
        public void Select() { Engine.Selected = this; }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class Toggle : Selectable
    {
        bool on;
        ToggleGroup _group;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (on && _group != null) _group.TurnOthersOff(this);
                onValueChanged.Invoke(on);
            }
        }
        public ToggleGroup group
        {
            get => _group;
            set
            {
                _group?.toggles.Remove(this);
                _group = value;
                if (_group == null) return;
                _group.toggles.Add(this);
                if (on) _group.TurnOthersOff(this);
            }
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        [NonSerialized] internal readonly List<Toggle> toggles = new List<Toggle>();
        internal void TurnOthersOff(Toggle t)
        {
            foreach (var o in toggles.ToArray()) if (o != t && o) o.isOn = false;
        }
    }
}
