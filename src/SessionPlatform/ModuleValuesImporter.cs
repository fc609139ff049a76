using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the communication managers, one per environment in Variables.Environment order.
/// </summary>
public class ModuleValuesImporter : MonoBehaviour
{
    public List<CommunicationManagerHandler> CommunicationManagerHandlerList = new List<CommunicationManagerHandler>();
}
