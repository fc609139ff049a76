using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.Parameters
{
    /// <summary>
    /// A labelled slider of the settings screens. The handler wired to the slider's
    /// onValueChanged runs on every change, including those made through SetValue.
    /// </summary>
    public class SliderBlock : MonoBehaviour
    {
        public Slider Slider_AttachedSlider;

        public void SetValue(float newValue)
        {
            Slider_AttachedSlider.value = newValue;
        }

        public float GetValue()
        {
            return Slider_AttachedSlider.value;
        }
    }
}
