using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.UI;
using LorreNix.Parameters;

/// <summary>
/// A parameter bound to one of the screen's controls, from which its value is read.
/// </summary>
public class CommunicationParameter : AParameter
{
    public ParameterUIComponentType UIComponentType;
    // One slot per ParameterUIComponentType value; only the slot of UIComponentType is read.
    [JsonIgnore]
    public List<UnityEngine.Object> UIComponents;

    // The status, tooltip, description, images, value settings, read-only flag, unit, category and
    // order describe how the session platform shows the parameter; this program does not use them.
    public CommunicationParameter(DictionaryStringString name, ParameterStatusType status, ParameterUIComponentType uiComponentType, string tooltip, DictionaryStringString description, string imagesPath, string valuesSettings, List<UnityEngine.Object> uiComponents, object content, bool isReadOnly, Type type, string unit, string category, bool isDirector, int order)
    {
        Name = name;
        UIComponentType = uiComponentType;
        UIComponents = uiComponents;
        Content = content;
        ParameterType = type;
        IsDirector = isDirector;
    }

    /// <summary>
    /// Sets Content to the current value of the bound control. A dropdown's value is written as a
    /// DropdownInfo, which is how the director parameter's index is read back.
    /// </summary>
    public void ReadContent()
    {
        UnityEngine.Object component = UIComponents[(int)UIComponentType];
        switch (UIComponentType)
        {
            case ParameterUIComponentType.INPUTFIELD: Content = ((InputField)component).text; break;
            case ParameterUIComponentType.TEXT: Content = ((Text)component).text; break;
            case ParameterUIComponentType.DROPDOWN: Content = new DropdownInfo { IndexSelected = ((Dropdown)component).value }; break;
            case ParameterUIComponentType.SLIDER: Content = ((Slider)component).value; break;
            case ParameterUIComponentType.TOGGLE: Content = ((Toggle)component).isOn; break;
            case ParameterUIComponentType.SLIDERBLOCK: Content = ((SliderBlock)component).GetValue(); break;
            case ParameterUIComponentType.DROPDOWNBLOCK: Content = new DropdownInfo { IndexSelected = ((DropdownBlock)component).GetValue() }; break;
        }
    }
}
