/*
 * Sets the scene skybox and ambient colour once at start from the current environment. Sphere,
 * Barany and Optospace share the sphere skybox, and Optospace gets a darker ambient than the other
 * two. Optotree uses its own skybox with white light. Optostation and Planetarium clear the
 * skybox.
 */
using UnityEngine;

public class LightManager : MonoBehaviour
{
    public Material SphereSkyBox;
    public Material OptotreeSkyBox;
    void Start()
    {
        switch (Variables.instance.CurrentEnvironment)
        {
            case Variables.Environment.Sphere:
                RenderSettings.skybox = SphereSkyBox;
                RenderSettings.ambientLight = new Color32(86, 82, 80, 255);
                break;
            case Variables.Environment.Barany:
                RenderSettings.skybox = SphereSkyBox;
                RenderSettings.ambientLight = new Color32(86, 82, 80, 255);
                break;
            case Variables.Environment.Optotree:
                RenderSettings.skybox = OptotreeSkyBox;
                RenderSettings.ambientLight = Color.white;
                break;
            case Variables.Environment.Optospace:
                RenderSettings.skybox = SphereSkyBox;
                RenderSettings.ambientLight = new Color32(24, 22, 20, 255);
                break;
            case Variables.Environment.Optostation:
                RenderSettings.skybox = null;
                RenderSettings.ambientLight = new Color32(86, 82, 80, 255);
                break;
            case Variables.Environment.Planetarium:
                RenderSettings.skybox = null;
                RenderSettings.ambientLight = Color.black;
                break;
            // Any other environment value leaves RenderSettings as the scene already set them.
            default:
                break;
        }
    }
}
