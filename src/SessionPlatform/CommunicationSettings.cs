using System.Collections.Generic;

/// <summary>
/// Layout of the session platform's files (Input.json and the output file): the parameters by Id
/// under Settings.SessionParametersManager.ParameterManager.
/// </summary>
public class CommunicationSettings
{
    public SettingsContent Settings = new SettingsContent();

    public class SettingsContent
    {
        public SessionParametersManagerContent SessionParametersManager = new SessionParametersManagerContent();
    }

    public class SessionParametersManagerContent
    {
        public ParameterManagerContent ParameterManager = new ParameterManagerContent();
    }

    public class ParameterManagerContent
    {
        public Dictionary<string, AParameter> Parameters = new Dictionary<string, AParameter>();
    }
}
