/*
 * Single-instance component that parents its object to the main camera so it follows the view, and
 * detaches it to the world origin with zero rotation.
 */
using UnityEngine;

public class Asservissement : MonoBehaviour
{
    static public Asservissement instance;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }
    public void EnableAsservissement()
    {
        transform.SetParent(Camera.main.transform);
    }
    public void DisableAsservissement()
    {
        gameObject.transform.parent = null;
        transform.position = Vector3.zero;
        transform.eulerAngles = Vector3.zero;
    }
}
