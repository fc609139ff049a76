using UnityEngine;
using UnityEngine.UI;

namespace LorreNix.Parameters
{
    /// <summary>
    /// A labelled dropdown of the settings screens. The handler wired to the dropdown's
    /// onValueChanged runs on every change, including those made through SetValue.
    /// </summary>
    public class DropdownBlock : MonoBehaviour
    {
        public Dropdown Dropdown_AttachedDropdown;

        public void SetValue(int newValue)
        {
            Dropdown_AttachedDropdown.value = newValue;
        }

        public int GetValue()
        {
            return Dropdown_AttachedDropdown.value;
        }
    }
}
