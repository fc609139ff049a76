/*
 * Builds a sphere of outward-facing spotlights around this object's position, spaced by
 * Variables.instance.LightGapsAngle and set from its intensity and diameter values. Instance finds
 * the scene's component on first access, or creates a GameObject to hold one. Start builds the
 * sphere once and RefreshPlanetarium clears and rebuilds it, while SetLightIntensity and
 * SetLightSize change existing lights in place.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlanetariumLights : MonoBehaviour
{
    public GameObject LightPrefab;
    public List<GameObject> Lights;

    private float m_diameter = 0.1f;

    private static PlanetariumLights instance;
    public static PlanetariumLights Instance
    {
        get
        {
            // The cached reference is used until it compares as null, which also happens once the
            // component is destroyed.
            if (instance == null)
            {
                instance = FindObjectOfType<PlanetariumLights>();
                if (instance == null)
                {
                    GameObject go = new GameObject();
                    go.name = "Generated_PlanetariumLights";
                    instance = go.AddComponent<PlanetariumLights>();
                }
            }

            return instance;
        }
        set
        {
            instance = value;
        }
    }

    private void Start()
    {
        RefreshPlanetarium();
    }

    public void SetLightIntensity(float newIntensity)
    {
        foreach (GameObject light in Lights)
        {
            light.GetComponent<Light>().intensity = newIntensity;
        }
    }

    public void SetLightSize(float newSize)
    {
        foreach (GameObject light in Lights)
        {
            light.GetComponent<Light>().spotAngle = newSize;
        }
    }

    public void RefreshPlanetarium()
    {
        ClearLights();

        // Zeroed so the layout starts from a known rotation; the 90° x tilt at the end is then
        // absolute and does not stack across refreshes.
        transform.eulerAngles = Vector3.zero;

        int factor = (int)Variables.instance.LightGapsAngle;

        // Snaps the gap down to a divisor of 360 and stores it back in Variables: 10 stays 10, and
        // 7 becomes 6. Below 1 the gap truncates to 0, and the modulo throws.
        while (360 % factor > 0)
        {
            factor--;
        }

        Variables.instance.LightGapsAngle = factor;

        float sphere_radius = m_diameter * 0.5f;

        // The step is twice the gap: a gap of 10 gives 20° steps, 18 values each of theta and phi,
        // and 324 candidates before duplicates are dropped.
        for (float theta = 0; theta < 2.0f * Mathf.PI; theta += (Variables.instance.LightGapsAngle * 2) * Mathf.Deg2Rad)
        {
            for (float phi = 0; phi < 2.0f * Mathf.PI; phi += (Variables.instance.LightGapsAngle * 2) * Mathf.Deg2Rad)
            {
                bool check = false;
                Vector3 point_sphere = new Vector3(sphere_radius * Mathf.Cos(theta) * Mathf.Sin(phi) + transform.position.x,
                                    sphere_radius * Mathf.Sin(theta) * Mathf.Sin(phi) + transform.position.y,
                                    sphere_radius * Mathf.Cos(phi) + transform.position.z
                                    );



                for (int i = 0; i < Lights.Count; i++)
                {
                    if ((point_sphere - Lights[i].transform.position).magnitude <= 0.0001f)
                    {
                        check = true;
                        break;
                    }
                }

                if (!check)
                {

                    Vector3 center_coord = transform.position;
                    Vector3 direction = point_sphere - center_coord;

                    GameObject light = Instantiate(LightPrefab, point_sphere, Quaternion.identity, transform);
                    light.transform.forward = direction.normalized;
                    Light l = light.GetComponent<Light>();
                    l.intensity = Variables.instance.LightIntensity;
                    l.spotAngle = Variables.instance.LightDiameter;
                    Lights.Add(light);
                }

            }
        }

        transform.eulerAngles = Vector3.right * 90;
    }

    /// <summary>
    /// Destroy is deferred, but Clear empties the list at once, so a rebuild in the same frame
    /// starts its duplicate check from zero lights.
    /// </summary>
    public void ClearLights()
    {
        foreach(GameObject light in Lights)
        {
            Destroy(light);
        }

        Lights.Clear();
    }
}
