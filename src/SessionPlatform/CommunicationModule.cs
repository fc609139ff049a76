using System.Collections.Generic;

/// <summary>
/// A group of parameters of a CommunicationManagerHandler.
/// </summary>
[System.Serializable]
public class CommunicationModule
{
    public List<ParameterBinding> BoundParameters = new List<ParameterBinding>();
    Dictionary<string, CommunicationParameter> parameters;

    /// <summary>
    /// Built from BoundParameters on first use; result parameters are added to it later.
    /// </summary>
    public Dictionary<string, CommunicationParameter> Parameters
    {
        get
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, CommunicationParameter>();
                foreach (ParameterBinding binding in BoundParameters)
                {
                    // The control sits in the slot of its kind; the other slots stay null.
                    List<UnityEngine.Object> uicomponents = new List<UnityEngine.Object>(new UnityEngine.Object[System.Enum.GetValues(typeof(ParameterUIComponentType)).Length]);
                    uicomponents[(int)binding.UIComponentType] = binding.UIComponent;
                    CommunicationParameter parameter = new CommunicationParameter(new DictionaryStringString(), 0, binding.UIComponentType, "", null, "", "", uicomponents, null, false, AParameter.Type.SESSIONPARAMETER, "", "", binding.IsDirector, 0);
                    parameter.Id = binding.Id;
                    parameters.Add(parameter.Id, parameter);
                }
            }
            return parameters;
        }
    }
}
