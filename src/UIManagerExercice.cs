/*
 * Drives the exercise screen from the shared Variables singleton. Start copies the stored settings
 * into the controls, shows planetarium-only controls only in that environment, hides the marking
 * popup and then activates the communication manager. Each public handler reads one control and
 * writes it to Variables. The opacity, light and room handlers also push the value straight to
 * OpacityManager, PlanetariumLights or EnvironmentManager, so the scene changes at once. The end
 * popup takes a comfort score of 0 to 10, which is added to the output.
 */
using UnityEngine;
using UnityEngine.UI;
using LorreNix.Parameters;

public class UIManagerExercice : MonoBehaviour
{
    /// <summary>
    /// Its index holds the current environment and its option text fills EnvironmentText, so its
    /// options must follow Variables.Environment order.
    /// </summary>
    public Dropdown EnvironmentsGhostDropdown;
    public Button PlayButton;
    public Button PauseButton;

    public SliderBlock SpeedSliderblock;
    public SliderBlock OpacitySliderblock;
    public Toggle AudioToggle;
    public Toggle AsservissementToggle;

    /// <summary>
    /// Extra objects that are shown and hidden together with the planetarium controls in
    /// UpdateUIWithEnvironments.
    /// </summary>
    public GameObject[] UIDynamicComponents;
    public Toggle AutomaticInversionToggle;
    public SliderBlock InversionIntervalSliderblock;
    /// <summary>
    /// Moved only by SetInversionIntervalFeedback; nothing here writes its value back to Variables.
    /// </summary>
    public Slider InversionIntervalFeedbackSlider;

    public SliderBlock LightSizeSliderblock;
    public SliderBlock LightGapsSliderblock;
    public SliderBlock LightIntensitySliderblock;
    public Toggle LightRoomToggle;
    public Dropdown PlanetariumEnvironmentDropdown;
    public SliderBlock SphericRoomSizeSliderblock;
    public SliderBlock WallFrontDistanceSliderblock;
    public SliderBlock WallRightDistanceSliderblock;
    public SliderBlock WallLeftDistanceSliderblock;


    public Text EnvironmentText;
    public Text HorizontalOrientationText;
    public Text VerticalOrientationText;
    public Text TimeText;
    public Text ElapsedTimeGhostText;

    public GameObject MarkingPopup;
    public InputField MarkingInputfield;

    /// <summary>
    /// Set by the first Awake; any later copy removes itself.
    /// </summary>
    public static UIManagerExercice instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroy(this) removes only this component, so a duplicate's GameObject and its other
            // components stay.
            Destroy(this);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Needs Variables.instance to exist already. Visibility is settled before any value is
        // loaded.
        UpdateUIWithEnvironments();

        // The enum value becomes the dropdown index: Optotree (2) selects the third option, and
        // that option's text is shown further down.
        EnvironmentsGhostDropdown.value = (int)Variables.instance.CurrentEnvironment;

        SpeedSliderblock.SetValue(Variables.instance.RotationSpeed);
        // F0 rounds away the decimals: 89.6 shows as 90.
        HorizontalOrientationText.text = Variables.instance.HorizontalOrientation.ToString("F0");
        VerticalOrientationText.text = Variables.instance.VerticalOrientation.ToString("F0");
        AudioToggle.isOn = Variables.instance.AudioIsEnabled;
        OpacitySliderblock.SetValue(Variables.instance.Opacity);

        AutomaticInversionToggle.isOn = Variables.instance.AutomaticInversionIsEnabled;
        InversionIntervalSliderblock.SetValue(Variables.instance.AutomaticInversionInterval);

        // Planetarium values are loaded only here. In other environments those controls stay
        // hidden and keep their scene values.
        if (Variables.instance.CurrentEnvironment == Variables.Environment.Planetarium)
        {
            LightIntensitySliderblock.SetValue(Variables.instance.LightIntensity);
            LightSizeSliderblock.SetValue(Variables.instance.LightDiameter);
            LightGapsSliderblock.SetValue(Variables.instance.LightGapsAngle);
            LightRoomToggle.isOn = Variables.instance.LightRoom;
            PlanetariumEnvironmentDropdown.value = (int)Variables.instance.CurrentPlanetariumEnvironment;
            SphericRoomSizeSliderblock.SetValue(Variables.instance.SphericRoomSize);
            WallFrontDistanceSliderblock.SetValue(Variables.instance.WallFrontDist);
            WallLeftDistanceSliderblock.SetValue(Variables.instance.WallLeftDist);
            WallRightDistanceSliderblock.SetValue(Variables.instance.WallRightDist);
        }

        // Reads the option at the index just set, so that index must fall within the option list.
        EnvironmentText.text = EnvironmentsGhostDropdown.options[EnvironmentsGhostDropdown.value].text;

        // The marking popup starts hidden; DisplayEndPopUp(true) shows it.
        DisplayEndPopUp(false);


        // Runs last, once every control holds its stored value.
        CommunicationManagerActivator.instance.ActivateCommunicationManagerHandler();

    }

    void UpdateUIWithEnvironments()
    {
        // In the planetarium every related control is shown, and UpdateUIWithRoomShape then picks
        // the sphere or the wall sliders. Elsewhere all of them are hidden, those sliders
        // included.
        if (Variables.instance.CurrentEnvironment == Variables.Environment.Planetarium)
        {
            // Active tous les composants de l'interface liés à l'environnement en cours
            foreach (GameObject component in UIDynamicComponents)
            {
                component.SetActive(true);
            }
            LightSizeSliderblock.gameObject.SetActive(true);
            LightGapsSliderblock.gameObject.SetActive(true);
            LightIntensitySliderblock.gameObject.SetActive(true);
            LightRoomToggle.gameObject.SetActive(true);
            // The dropdown's parent is toggled, so everything grouped under that parent shows or
            // hides with it.
            PlanetariumEnvironmentDropdown.transform.parent.gameObject.SetActive(true);
            PlanetariumEnvironmentDropdown.value = (int)Variables.instance.CurrentPlanetariumEnvironment;

            UpdateUIWithRoomShape();
        }
        else
        {
            foreach (GameObject component in UIDynamicComponents)
            {
                component.SetActive(false);
            }
            LightSizeSliderblock.gameObject.SetActive(false);
            LightGapsSliderblock.gameObject.SetActive(false);
            LightIntensitySliderblock.gameObject.SetActive(false);
            LightRoomToggle.gameObject.SetActive(false);
            PlanetariumEnvironmentDropdown.transform.parent.gameObject.SetActive(false);
            SphericRoomSizeSliderblock.gameObject.SetActive(false);
            WallFrontDistanceSliderblock.gameObject.SetActive(false);
            WallRightDistanceSliderblock.gameObject.SetActive(false);
            WallLeftDistanceSliderblock.gameObject.SetActive(false);
        }
    }

    public void UpdateUIWithRoomShape()
    {
        // Room shows the three wall sliders and hides the sphere size; the other enum value,
        // Sphere, does the reverse.
        if (Variables.instance.CurrentPlanetariumEnvironment == Variables.PlanetariumEnvironment.Room)
        {
            SphericRoomSizeSliderblock.gameObject.SetActive(false);
            WallFrontDistanceSliderblock.gameObject.SetActive(true);
            WallRightDistanceSliderblock.gameObject.SetActive(true);
            WallLeftDistanceSliderblock.gameObject.SetActive(true);
        }
        else // forcément Variables.PlanetariumEnvironment.Sphere ici
        {
            SphericRoomSizeSliderblock.gameObject.SetActive(true);
            WallFrontDistanceSliderblock.gameObject.SetActive(false);
            WallRightDistanceSliderblock.gameObject.SetActive(false);
            WallLeftDistanceSliderblock.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only stores the value in Variables. Unlike SetOpacity, nothing in the scene is told here,
    /// and the same holds for the audio and inversion handlers.
    /// </summary>
    public void SetSpeed()
    {
        Variables.instance.RotationSpeed = SpeedSliderblock.GetValue();
    }

    public void SetHorizontalOrientationText()
    {
        HorizontalOrientationText.text = Variables.instance.HorizontalOrientation.ToString("F0");
    }

    public void SetVerticalOrientationText()
    {
        VerticalOrientationText.text = Variables.instance.VerticalOrientation.ToString("F0");
    }

    /// <summary>
    /// The value is stored first, then applied at once through OpacityManager.
    /// </summary>
    public void SetOpacity()
    {
        var opacity = OpacitySliderblock.GetValue();
        Variables.instance.Opacity = opacity;
        OpacityManager.instance.SetOpacity(opacity);
    }

    public void ToggleAudio()
    {
        Variables.instance.AudioIsEnabled = AudioToggle.isOn;
    }

    /// <summary>
    /// The toggle's state is not kept in Variables and Start does not set it. The choice is only
    /// passed on to Asservissement.
    /// </summary>
    public void SetAsservissement()
    {
        if (AsservissementToggle.isOn)
        {
            Asservissement.instance.EnableAsservissement();
        }
        else
        {
            Asservissement.instance.DisableAsservissement();
        }
    }

    /// <summary>
    /// Play and pause only flip Game.isPlaying.
    /// </summary>
    public void SetPlay()
    {
        Game.instance.isPlaying = true;
    }

    public void SetPause()
    {
        Game.instance.isPlaying = false;
    }

    public void ToggleAutomaticInversion()
    {
        Variables.instance.AutomaticInversionIsEnabled = AutomaticInversionToggle.isOn;
    }

    public void SetInversionInterval()
    {
        Variables.instance.AutomaticInversionInterval = InversionIntervalSliderblock.GetValue();
    }

    /// <summary>
    /// Display only: takes a value from outside and moves the feedback slider to it.
    /// </summary>
    public void SetInversionIntervalFeedback(float newValue)
    {
        InversionIntervalFeedbackSlider.value = newValue;
    }

    /// <summary>
    /// Stored, then passed to PlanetariumLights so the light changes at once.
    /// </summary>
    public void SetLightSize()
    {
        var lightDiameter = LightSizeSliderblock.GetValue();
        Variables.instance.LightDiameter = lightDiameter;
        PlanetariumLights.Instance.SetLightSize(lightDiameter);
    }

    /// <summary>
    /// Any exception is logged together with which of the three references is null, then dropped so
    /// the UI keeps running. If the failure comes from PlanetariumLights, Variables already holds
    /// the new intensity.
    /// </summary>
    public void SetLightIntensity()
    {
        try
        {
            var lightIntensity = LightIntensitySliderblock.GetValue();
            Variables.instance.LightIntensity = lightIntensity;
            PlanetariumLights.Instance.SetLightIntensity(lightIntensity);
        }
        catch (System.Exception e)
        {
            Debug.Log("Is PlanetariumLights.instance null : " + (PlanetariumLights.Instance == null));
            Debug.Log("Is Variables.instance null : " + (Variables.instance == null));
            Debug.Log("Is LightIntensitySliderblock null : " + (LightIntensitySliderblock == null));
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Stores the angle first, then asks PlanetariumLights for a refresh without passing any value.
    /// </summary>
    public void SetLightGaps()
    {
        Variables.instance.LightGapsAngle = LightGapsSliderblock.GetValue();
        PlanetariumLights.Instance.RefreshPlanetarium();
    }

    public void SetRoomShape()
    {
        // The dropdown index is cast to PlanetariumEnvironment: 0 is Room and 1 is Sphere.
        Variables.instance.CurrentPlanetariumEnvironment = (Variables.PlanetariumEnvironment)PlanetariumEnvironmentDropdown.value;
        if (Variables.instance.CurrentPlanetariumEnvironment == Variables.PlanetariumEnvironment.Room)
        {
            // Room builds walls and any other value builds a sphere. The visible sliders are then
            // matched to the new shape.
            EnvironmentManager.instance.SetWallsRoom();
        }
        else
        {
            EnvironmentManager.instance.SetSphericRoom();
        }

        UpdateUIWithRoomShape();
    }

    /// <summary>
    /// Each size or distance handler stores its value and applies it to EnvironmentManager straight
    /// away.
    /// </summary>
    public void SetSphericRoomSize()
    {
        var sphericRoomSize = SphericRoomSizeSliderblock.GetValue();
        Variables.instance.SphericRoomSize = sphericRoomSize;
        EnvironmentManager.instance.SetSphericRoomSize(sphericRoomSize);
    }

    public void SetWallFrontDistance()
    {
        var wallFrontDist = WallFrontDistanceSliderblock.GetValue();
        Variables.instance.WallFrontDist = wallFrontDist;
        EnvironmentManager.instance.SetWallFrontDistance(wallFrontDist);
    }

    public void SetWallLeftDistance()
    {
        var wallLeftDist = WallLeftDistanceSliderblock.GetValue();
        Variables.instance.WallLeftDist = wallLeftDist;
        EnvironmentManager.instance.SetWallLeftDistance(wallLeftDist);
    }

    public void SetWallRightDistance()
    {
        var wallRightDist = WallRightDistanceSliderblock.GetValue();
        Variables.instance.WallRightDist = wallRightDist;
        EnvironmentManager.instance.SetWallRightDistance(wallRightDist);
    }

    /// <summary>
    /// Shows whole numbers only: 59.7 shows as 60.
    /// </summary>
    public void SetTimeText(float newTime)
    {
        TimeText.text = newTime.ToString("F0");
    }

    public void SetElapsedTimeGhostText(float newTime)
    {
        ElapsedTimeGhostText.text = newTime.ToString("F0");
    }

    public void DisplayEndPopUp(bool isDisplayed)
    {
        MarkingPopup.SetActive(isDisplayed);
    }



    /// <summary>
    /// The typed score is held to 0..10: "15" becomes "10" and "-2" becomes "0". An empty field
    /// stays empty so it can be cleared, and so does one that holds no number, such as a lone "-".
    /// </summary>
    public void ClampMark()
    {
        // A number too big for int, such as 99999999999, fails TryParse and clears the field
        // instead of becoming 10.
        MarkingInputfield.text = int.TryParse(MarkingInputfield.text, out int mark) ? Mathf.Clamp(mark, 0, 10).ToString() : "";
    }

    /// <summary>
    /// Sends the text as it stands, labelled in French and English. It is held to 0..10 only if
    /// ClampMark has run on it. An empty field adds nothing.
    /// </summary>
    public void AddMarkToOutput()
    {
        if (MarkingInputfield.text != "")
        {
            CommunicationManagerActivator.instance.AddParameterToOutput(MarkingInputfield.text, "Note de confort", "Comfort note");
        }
    }
}
