/*
 * Chooses the session environment and activates the matching communication manager. On Awake, when
 * both gp.lock and Input.json exist in the data folder's parent, it reads the input settings,
 * takes the environment from the first parameter marked as director and stores it in Variables.
 * Otherwise it only logs whether each file exists. ActivateCommunicationManagerHandler then
 * enables exactly one handler, picked by the environment's enum number, from the importer's list
 * or from this object's children. AddParameterToOutput appends a text result parameter to the
 * first module of that active handler.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class CommunicationManagerActivator : MonoBehaviour
{
    /// <summary>
    /// Environment read from the input file; becomes Sphere when the director parameter's content
    /// is not a JSON object.
    /// </summary>
    Variables.Environment environmentFromInput;

    public ModuleValuesImporter ValuesImporter;
    public CommunicationManagerHandler ActivatedCommunicationManager;
    public static CommunicationManagerActivator instance;

    void Awake()
    {
        //Singleton pattern
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }

        // Without both files the environment stays whatever Variables already holds, and no
        // handler is activated from here.
        if (File.Exists(Application.dataPath + "/../gp.lock") && File.Exists(Application.dataPath + "/../Input.json"))
        {
            Debug.Log("exist");

                //Deserialize input file
                CommunicationSettings communicationSettings = CommunicationManager.ImportClass(Application.dataPath + "/../Input.json", typeof(CommunicationSettings), false) as CommunicationSettings;

                //Browse input file values to find the director parameter, which holds the environment
                foreach (AParameter parameterValue in communicationSettings.Settings.SessionParametersManager.ParameterManager.Parameters.Values)
                {
                    // The break means only the first director parameter is used; if none is
                    // marked, CurrentEnvironment is unchanged but activation below still runs.
                    if (parameterValue.IsDirector)
                    {
                        Newtonsoft.Json.Linq.JObject component = parameterValue.Content as Newtonsoft.Json.Linq.JObject;
                        if (component != null)
                        {
                            DropdownInfo content = component.ToObject<DropdownInfo>();
                            // IndexSelected is cast straight to the enum, so the environment is
                            // the Environment value whose number equals the selected dropdown
                            // index.
                            this.environmentFromInput = (Variables.Environment)content.IndexSelected;
                            Debug.Log("Selected environment : " + this.environmentFromInput.ToString());
                        }
                        else
                        {
                            this.environmentFromInput = Variables.Environment.Sphere;
                            Debug.Log("Default environment : " + this.environmentFromInput.ToString());
                        }
                        Variables.instance.CurrentEnvironment = this.environmentFromInput;
                        break;
                    }
                }


                //Activate Communication manager of the required environment
                ActivateCommunicationManagerHandler();
        }
        else
        {
            Debug.Log("File : " + Application.dataPath + "/../gp.lock found : " + File.Exists(Application.dataPath + "/../gp.lock"));
            Debug.Log("File : " + Application.dataPath + "/../Input.json found : " + File.Exists(Application.dataPath + "/../Input.json"));
        }
    }

    /// <summary>
    /// Deactivates every candidate first, then activates the one at the environment's index, so
    /// list or child order must follow the Environment enum numbers; an index past the count
    /// throws.
    /// </summary>
    public void ActivateCommunicationManagerHandler()
    {
        if (ValuesImporter)
        {
            for (int i = 0; i < ValuesImporter.CommunicationManagerHandlerList.Count; i++)
            {
                ValuesImporter.CommunicationManagerHandlerList[i].gameObject.SetActive(false);
            }
            ValuesImporter.CommunicationManagerHandlerList[(int)Variables.instance.CurrentEnvironment].gameObject.SetActive(true);
            ActivatedCommunicationManager = ValuesImporter.CommunicationManagerHandlerList[(int)Variables.instance.CurrentEnvironment];
        }
        else
        {
            // Without an importer, this object's direct children are the handlers, and the chosen
            // child must carry a CommunicationManagerHandler component.
            foreach (Transform communicationManager in transform)
            {
                communicationManager.gameObject.SetActive(false);
            }
            transform.GetChild((int)Variables.instance.CurrentEnvironment).gameObject.SetActive(true);
            this.ActivatedCommunicationManager = transform.GetChild((int)Variables.instance.CurrentEnvironment).GetComponent<CommunicationManagerHandler>();
        }
    }

    /// <summary>
    /// Wraps the value in a temporary Text object, builds a result parameter around it with the
    /// Text in the second of seven UI slots and the rest null, names it in French and English, and
    /// adds it under its Id to the first module of the active handler.
    /// </summary>
    public void AddParameterToOutput(string newParameter, string frenchName, string englishName)
    {
        GameObject textObject = new GameObject
        {
            name = "tmp_text"
        };
        Text textComponent = textObject.AddComponent<Text>();
        textComponent.text = newParameter;
        DictionaryStringString dictionaryStringString = new DictionaryStringString();
        ParameterStatusType parameterStatusType = 0;
        ParameterUIComponentType parameterUIComponentType = ParameterUIComponentType.TEXT;
        string parameterUITooltip = "";
        string parameterUIImagesPath = "";
        string parameterUIValuesSettings = "";
        List<UnityEngine.Object> uicomponents = new List<UnityEngine.Object>
        {
            null,
            textComponent,
            null,
            null,
            null,
            null,
            null
        };
        CommunicationParameter newOutputParameter = new CommunicationParameter(dictionaryStringString, parameterStatusType, parameterUIComponentType, parameterUITooltip, null, parameterUIImagesPath, parameterUIValuesSettings, uicomponents, null, true, AParameter.Type.RESULTPARAMETER, "", "", false, 100);
        newOutputParameter.Name.Add("French", frenchName);
        newOutputParameter.Name.Add("English", englishName);
        // Goes through the static instance, so ActivateCommunicationManagerHandler must already
        // have run and set ActivatedCommunicationManager.
        instance.ActivatedCommunicationManager.CommunicationModules[0].Parameters.Add(newOutputParameter.Id, newOutputParameter);
    }
}
