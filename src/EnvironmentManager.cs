using UnityEngine;

/// <summary>
/// Shows the chosen environment and applies its settings from Variables once at start. The public
/// setters below are driven by the therapist's UI.
/// </summary>
public class EnvironmentManager : MonoBehaviour
{
    public GameObject[] Environments;
    public Material BaranyStripes;
    public ParticleSystem OptospaceStars;
    public GameObject PlanetariumWalls;
    public GameObject OptostationSkybox;
    public Transform PlanetariumSphericRoom;
    public Transform PlanetariumWallRoom;
    public Transform PlanetariumWallFront;
    public Transform PlanetariumWallLeft;
    public Transform PlanetariumWallRight;


    public static EnvironmentManager instance;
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
    void Start()
    {

        //SET THE CORRECT ENVIRONMENT
        for (int i = 0; i < Environments.Length; i++)
        {
            if ((int)Variables.instance.CurrentEnvironment == i)
            {
                Environments[i].SetActive(true);
            }
            else
            {
                Environments[i].SetActive(false);
            }
        }

        if (Variables.instance.CurrentEnvironment == Variables.Environment.Barany)
        {
            //SET THE CORRECT SIZE FOR THE STRIPES
            BaranyStripes.mainTextureScale = new Vector2(Variables.instance.StripesFrequency, 1);
        }

        if (Variables.instance.CurrentEnvironment == Variables.Environment.Optospace)
        {
            //SET THE CORRECT SIZE AND AMOUNT OF STARS
            ParticleSystem.MainModule starsMain = OptospaceStars.main;
            // Start size affects only particles emitted from now on. maxParticles caps how many
            // stars exist at once.
            starsMain.startSize = Variables.instance.StarSize;
            starsMain.maxParticles = Variables.instance.StarNumber;
        }


        if (Variables.instance.CurrentEnvironment == Variables.Environment.Planetarium)
        {
            //SHOW THE WALLS
            PlanetariumWalls.SetActive(true);

        }
        else
        {
            PlanetariumWalls.SetActive(false);
        }

            //SHOW THE OPTOSTATION SKYBOX OBJECT ONLY IN OPTOSTATION
            if (Variables.instance.CurrentEnvironment == Variables.Environment.Optostation)
        {
            OptostationSkybox.SetActive(true);
        }
        else
        {
            OptostationSkybox.SetActive(false);
        }

    }
    /*Function called by a UnityEvent of the toggle in the CommunicationManager*/
    public void SetSphericRoom()
    {
        PlanetariumSphericRoom.gameObject.SetActive(true); PlanetariumWallRoom.gameObject.SetActive(false);
    }
    /*Function called by a UnityEvent of the toggle in the CommunicationManager*/
    public void SetWallsRoom()
    {
        PlanetariumSphericRoom.gameObject.SetActive(false); PlanetariumWallRoom.gameObject.SetActive(true);
    }
    /*Function called by a UnityEvent of the slider in the CommunicationManager*/
    public void SetSphericRoomSize(float newSize)
    {
        // Uniform scale, so 1 keeps the room at its authored size.
        PlanetariumSphericRoom.localScale = Vector3.one * newSize;
    }
    /*Function called by a UnityEvent of the slider in the CommunicationManager*/
    public void SetWallFrontDistance(float dist)
    {
        // Only world z changes, so the front wall slides straight toward or away from the origin.
        PlanetariumWallFront.position = new Vector3(PlanetariumWallFront.position.x, PlanetariumWallFront.position.y, dist);
    }
    /*Function called by a UnityEvent of the slider in the CommunicationManager*/
    public void SetWallLeftDistance(float dist)
    {
        // The left wall sits at negative x and the right wall at positive x. For example, a
        // distance of 3 places them at x = -3 and x = 3.
        PlanetariumWallLeft.position = new Vector3(-dist, PlanetariumWallLeft.position.y, PlanetariumWallLeft.position.z);
    }
    /*Function called by a UnityEvent of the slider in the CommunicationManager*/
    public void SetWallRightDistance(float dist)
    {
        PlanetariumWallRight.position = new Vector3(dist, PlanetariumWallRight.position.y, PlanetariumWallRight.position.z);
    }
}
