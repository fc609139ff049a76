/*
 * Billboard placement values, plus a component search that runs up the parent chain.
 */
using UnityEngine;
using UnityEngine.UI;

public class TOD_Billboard : MonoBehaviour
{
    public float Altitude;
    public float Azimuth;
    public float Distance = 1.0f;
    public float Size = 1.0f;

    private T GetComponentInParents<T>() where T : Component
    {
        Transform tr = transform; T c = tr.GetComponent<T>();
        // Climbs one parent per pass and returns null if no object in the chain has the component.
        while (c == null && tr.parent != null)
        {
            tr = tr.parent; c = tr.GetComponent<T>();
        }
        return c;
    }
}
