using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Reads the session platform's files.
/// </summary>
public static class CommunicationManager
{
    /// <summary>
    /// Reads the JSON file at path into a new object of the given type. The third argument is
    /// false at the only call and changes nothing here.
    /// </summary>
    public static object ImportClass(string path, System.Type type, bool option)
    {
        return JsonConvert.DeserializeObject(File.ReadAllText(path), type);
    }
}
