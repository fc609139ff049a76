using UnityEngine;

/*
 * Script global regroupant toutes les variables partagées entre l'ensemble des scènes
 */


public class Variables : MonoBehaviour
{
    // Environmemnt selected to display
    public enum Environment {Sphere=0, Barany, Optotree, Optospace, Optostation, Planetarium }
    /// <summary>
    /// Integer values index the environment dropdowns and the toggle group, so reordering this enum
    /// changes the UI mapping.
    /// </summary>
    public Environment CurrentEnvironment;

    // Paramètres des stimulis (vitesse, orientation...)
    public float RotationSpeed; // deg/sec, may be negative 
    public float HorizontalOrientation; // deg
    public float VerticalOrientation; //deg
    public float Opacity; // %

    // Paramètres des options (audio)
    public bool AudioIsEnabled;

    //Options de session limitée dans le temps
    public bool SessionIsTimed;
    public float SessionDuration; //min
    public bool AutomaticInversionIsEnabled;
    public float AutomaticInversionInterval; //s

    // Paramètres spécifiques des barres de Barany
    public float StripesFrequency; // cycles/deg

    // Paramètres spécifiques des optotrees et optospace
    public int StarNumber; // Number of stars per ring
    public float StarSize; // Diameter in degrees
    
    //Couronne lumineuse
    public float LightIntensity;
    public float LightDiameter; // Diameter in degrees
    public float LightGapsAngle; // Angle in degrees
    public bool LightRoom;
    
    //Forme de l'environnement
    public enum PlanetariumEnvironment {Room, Sphere};
    /// <summary>
    /// This is set from the room-shape dropdown index: 0 is Room, 1 is Sphere.
    /// </summary>
    public PlanetariumEnvironment CurrentPlanetariumEnvironment;
    public float SphericRoomSize; // width/height in m
    public float WallFrontDist; //m
    public float WallLeftDist; //m
    public float WallRightDist; //m

    // Static instance
    public static Variables instance;

    /// <summary>
    /// This is the single settings carrier shared by all scenes. The first instance is kept and
    /// survives scene loads.
    /// </summary>
    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }
        DontDestroyOnLoad(this);
    }
}
