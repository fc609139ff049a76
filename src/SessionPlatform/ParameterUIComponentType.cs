/// <summary>
/// The kind of control a parameter is bound to, and its slot in the parameter's list of UI
/// components.
/// </summary>
public enum ParameterUIComponentType { INPUTFIELD, TEXT, DROPDOWN, SLIDER, TOGGLE, SLIDERBLOCK, DROPDOWNBLOCK }
