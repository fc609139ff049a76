using System.Collections.Generic;

/// <summary>
/// A string to string dictionary, such as a name by language.
/// </summary>
[System.Serializable]
public class DictionaryStringString : Dictionary<string, string>
{
}
