using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The session platform's link for one environment (one handler per environment, in
/// Variables.Environment order). Its parameters are bound to the screen's controls; the ghost
/// dropdown of the environments is the director parameter.
/// </summary>
public class CommunicationManagerHandler : MonoBehaviour
{
    public List<CommunicationModule> CommunicationModules = new List<CommunicationModule>();

    public void RefreshInputFile()
    {
        WriteParameters(Application.dataPath + "/../Input.json");
    }

    public void RefreshOutputFile()
    {
        WriteParameters(Application.dataPath + "/../Output.json");
    }

    /// <summary>
    /// Writes every parameter of every module, by Id, with the value read from its control, in
    /// the layout CommunicationManagerActivator reads.
    /// </summary>
    void WriteParameters(string path)
    {
        CommunicationSettings communicationSettings = new CommunicationSettings();
        foreach (CommunicationModule module in CommunicationModules)
        {
            foreach (CommunicationParameter parameter in module.Parameters.Values)
            {
                parameter.ReadContent();
                communicationSettings.Settings.SessionParametersManager.ParameterManager.Parameters.Add(parameter.Id, parameter);
            }
        }
        File.WriteAllText(path, JsonConvert.SerializeObject(communicationSettings, Formatting.Indented));
    }
}
