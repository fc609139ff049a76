/// <summary>
/// A parameter of the session platform's files. Written as a CommunicationParameter, it is read
/// back as this class, and Content is then a JObject for an object value (a DropdownInfo).
/// </summary>
public class AParameter
{
    public enum Type { SESSIONPARAMETER, RESULTPARAMETER }

    public string Id = System.Guid.NewGuid().ToString();
    // Display name by language ("French", "English").
    public DictionaryStringString Name;
    // The director parameter chooses the environment of the session.
    public bool IsDirector;
    public object Content;
    public Type ParameterType;
}
