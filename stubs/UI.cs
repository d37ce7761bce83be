// Stand-in for the engine's UI, UnityEvents and TextMeshPro: plain values, nothing drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color = new Color(1, 1, 1); }
    public class Text : Graphic { public string text = ""; }
    public class Image : Graphic { }

    public class Slider : MonoBehaviour
    {
        private float _value;
        public float minValue;
        public float maxValue = 1;

        /// <summary>
        /// Setting value here only clamps it; unlike Unity's Slider, nothing is invoked and whole
        /// numbers are not applied.
        /// </summary>
        public float value
        {
            get => _value;
            set => _value = Math.Max(minValue, Math.Min(maxValue, value));
        }
    }

    public class InputField : MonoBehaviour { public string text = ""; }

    public class Toggle : MonoBehaviour
    {
        private bool _isOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T>(T arg);

    public class UnityEvent<T>
    {
        private UnityAction<T> _calls;

        public void AddListener(UnityAction<T> call)
        {
            _calls += call;
        }

        public void Invoke(T arg)
        {
            _calls?.Invoke(arg);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic { public string text = ""; }
    public class TMP_InputField : UnityEngine.MonoBehaviour { public string text = ""; }
}
