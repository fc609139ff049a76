/// <summary>
/// The state of a parameter on the session platform.
/// </summary>
public enum ParameterStatusType { ENABLED, DISABLED }
