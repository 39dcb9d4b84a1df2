// Stand-in for the game engine's UI components (UnityEngine.UI): they hold and report the values
// the scripts set; nothing is drawn. A slider calls the handler the scene wires to it when its
// value changes, as the engine's UI does.
using System;

namespace UnityEngine.UI
{
    public class Canvas : Behaviour { }

    public class Shadow : Behaviour { }

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Sprite overrideSprite;

        public RectTransform rectTransform => GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>();
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class Slider : Behaviour
    {
        public Action on_value_changed;
        private float _value;

        public float value
        {
            get => _value;
            set
            {
                bool changed = _value != value;
                _value = value;
                if (changed)
                {
                    on_value_changed?.Invoke();
                }
            }
        }
    }
}
