// Stand-in for the Unity engine: Selectable, Button and Slider.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        internal static readonly List<Selectable> live = new List<Selectable>();
        static Selectable() => EngineHost.OnReset += live.Clear;

        public bool interactable { get; set; } = true;

        internal override void EngineEnable() { base.EngineEnable(); live.Add(this); }
        internal override void EngineDisable() { base.EngineDisable(); live.Remove(this); }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        /// <summary>
        /// There is no wholeNumbers here, so values are never rounded; Unity rounds them when
        /// wholeNumbers is on.
        /// </summary>
        float m_MinValue, m_MaxValue = 1f, m_Value;

        public SliderEvent onValueChanged { get; } = new SliderEvent();
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        // Clamps into minValue..maxValue; onValueChanged runs only when the value changes.
        void Set(float v, bool notify = true)
        {
            v = v < m_MinValue ? m_MinValue : v > m_MaxValue ? m_MaxValue : v;
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }
}
