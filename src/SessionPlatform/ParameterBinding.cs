/// <summary>
/// Set in the scene: a parameter's Id, the kind of control it is bound to and that control.
/// </summary>
[System.Serializable]
public class ParameterBinding
{
    public string Id;
    public ParameterUIComponentType UIComponentType;
    public UnityEngine.Object UIComponent;
    public bool IsDirector;
}
