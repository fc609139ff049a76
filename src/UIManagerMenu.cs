/*
 * Drives the settings menu from the shared Variables singleton. Start loads every stored setting
 * into its control, hidden or not, and then sets which controls are shown and usable for the
 * current environment. Handlers only write the chosen value back to Variables; nothing here
 * applies it to a scene. Choosing Optotree locks the orientation controls at 0, and choosing
 * Planetarium shows the light and room controls. SelectAndRefreshInputFile raises a static flag
 * and then refreshes the input file through the communication manager.
 */
using UnityEngine;
using UnityEngine.UI;
using LorreNix.Parameters;

public class UIManagerMenu : MonoBehaviour
{
    /// <summary>
    /// Its children are toggles in Variables.Environment order; Start turns on the one at the
    /// current environment's index.
    /// </summary>
    public Transform EnvironmentsToggleGroup;
    /// <summary>
    /// Mirrors the chosen environment as an index, kept in step by SetEnvironment.
    /// </summary>
    public Dropdown EnvironmentsGhostDropdown;

    public SliderBlock SpeedSliderblock;
    public SliderBlock OpacitySliderblock;
    public Toggle AudioToggle;
    public Toggle SessionIsTimedToggle;
    public SliderBlock SessionDurationSliderblock;
    public Toggle AutomaticInversionToggle;
    public SliderBlock InversionIntervalSliderblock;

    public DropdownBlock OrientationPresetDropdown;
    public SliderBlock HorizontalOrientationSliderblock;
    public SliderBlock VerticalOrientationSliderblock;

    public SliderBlock StripesFrequencySliderblock;

    public SliderBlock StarNumberSliderblock;
    public SliderBlock StarSizeSliderblock;

    public SliderBlock LightSizeSliderblock;
    public SliderBlock LightGapsSliderblock;
    public SliderBlock LightIntensitySliderblock;
    public Toggle LightRoomToggle;
    public Dropdown PlanetariumEnvironmentDropdown;
    public SliderBlock SphericRoomSizeSliderblock;
    public SliderBlock WallFrontDistanceSliderblock;
    public SliderBlock WallRightDistanceSliderblock;
    public SliderBlock WallLeftDistanceSliderblock;

    public static UIManagerMenu instance;
    /// <summary>
    /// Static, so it outlives this component; this class only ever sets it to true.
    /// </summary>
    public static bool blockInitNeeded = false;

    /// <summary>
    /// Uses the same first-wins rule as Variables, but this object is not kept across scene loads.
    /// </summary>
    private void Awake()
    {
        if(instance==null)
        {
            instance = this;
        }
        else
        {
            // Removes only this component, not its GameObject.
            Destroy(this);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        EnvironmentsGhostDropdown.value = (int)Variables.instance.CurrentEnvironment;
        // Planetarium (5) turns on the sixth child, so the group needs a child for every enum
        // value.
        EnvironmentsToggleGroup.GetChild((int)Variables.instance.CurrentEnvironment).GetComponent<Toggle>().isOn = true;

        // Every setting is loaded, including the ones hidden for the current environment, so
        // switching environment shows the stored values.
        SpeedSliderblock.SetValue(Variables.instance.RotationSpeed);
        OpacitySliderblock.SetValue(Variables.instance.Opacity);
        AudioToggle.isOn = Variables.instance.AudioIsEnabled;
        
        SessionIsTimedToggle.isOn = Variables.instance.SessionIsTimed;
        SessionDurationSliderblock.SetValue(Variables.instance.SessionDuration);

        AutomaticInversionToggle.isOn = Variables.instance.AutomaticInversionIsEnabled;
        InversionIntervalSliderblock.SetValue(Variables.instance.AutomaticInversionInterval);
        
        // Loaded before UpdateUIWithEnvironments, which puts these sliders back to 0 for an
        // Optotree.
        HorizontalOrientationSliderblock.SetValue(Variables.instance.HorizontalOrientation);
        VerticalOrientationSliderblock.SetValue(Variables.instance.VerticalOrientation);

        StripesFrequencySliderblock.SetValue(Variables.instance.StripesFrequency);

        StarNumberSliderblock.SetValue(Variables.instance.StarNumber);
        StarSizeSliderblock.SetValue(Variables.instance.StarSize);

        LightIntensitySliderblock.SetValue(Variables.instance.LightIntensity);
        LightSizeSliderblock.SetValue(Variables.instance.LightDiameter);
        LightGapsSliderblock.SetValue(Variables.instance.LightGapsAngle);
        LightRoomToggle.isOn = Variables.instance.LightRoom;
        PlanetariumEnvironmentDropdown.value = (int)Variables.instance.CurrentPlanetariumEnvironment;
        SphericRoomSizeSliderblock.SetValue(Variables.instance.SphericRoomSize);
        WallFrontDistanceSliderblock.SetValue(Variables.instance.WallFrontDist);
        WallLeftDistanceSliderblock.SetValue(Variables.instance.WallLeftDist);
        WallRightDistanceSliderblock.SetValue(Variables.instance.WallRightDist);

        // Runs last, so visibility and locking follow the environment loaded above.
        UpdateUIWithEnvironments();
    }

    /// <summary>
    /// environmentID is the Variables.Environment value as an int. Variables and the ghost dropdown
    /// change only on a new value, but visibility is refreshed on every call.
    /// </summary>
    public void SetEnvironment(int environmentID)
    {
        if ((int)Variables.instance.CurrentEnvironment != environmentID)
        {
            Variables.instance.CurrentEnvironment = (Variables.Environment)environmentID;
            EnvironmentsGhostDropdown.value = environmentID;
        }
        
        UpdateUIWithEnvironments();
    }

    private void UpdateUIWithEnvironments()
    {

        // For an Optotree the preset and both orientation sliders are set to 0 and made
        // non-interactive.
        if (Variables.instance.CurrentEnvironment == Variables.Environment.Optotree)
        {
            // empêche l'utilisation de l'interface d'orientation si l'environnement est un optotree
            OrientationPresetDropdown.SetValue(0);
            OrientationPresetDropdown.Dropdown_AttachedDropdown.interactable = false;
            HorizontalOrientationSliderblock.SetValue(0);
            HorizontalOrientationSliderblock.Slider_AttachedSlider.interactable = false;
            VerticalOrientationSliderblock.SetValue(0);
            VerticalOrientationSliderblock.Slider_AttachedSlider.interactable = false;
        }
        else
        {
            // Other environments unlock these controls but keep their current values.
            OrientationPresetDropdown.Dropdown_AttachedDropdown.interactable = true;
            HorizontalOrientationSliderblock.Slider_AttachedSlider.interactable = true;
            VerticalOrientationSliderblock.Slider_AttachedSlider.interactable = true;
        }

        // Planetarium shows the light controls and lets UpdateUIWithRoomShape pick the sphere or
        // wall sliders; any other environment hides all of them.
        if (Variables.instance.CurrentEnvironment == Variables.Environment.Planetarium)
        {
            LightSizeSliderblock.gameObject.SetActive(true);
            LightGapsSliderblock.gameObject.SetActive(true);
            LightIntensitySliderblock.gameObject.SetActive(true);
            LightRoomToggle.gameObject.SetActive(true);
            PlanetariumEnvironmentDropdown.transform.parent.gameObject.SetActive(true);
            PlanetariumEnvironmentDropdown.value = (int)Variables.instance.CurrentPlanetariumEnvironment;

            UpdateUIWithRoomShape();
        }
        else
        {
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
        // Room shows the wall distance sliders; Sphere shows only the sphere size slider.
        if(Variables.instance.CurrentPlanetariumEnvironment == Variables.PlanetariumEnvironment.Room)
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
    /// Stores the shape and updates the sliders. Unlike the exercise screen, no room is built here.
    /// </summary>
    public void SetRoomShape()
    {
        Variables.instance.CurrentPlanetariumEnvironment = (Variables.PlanetariumEnvironment)PlanetariumEnvironmentDropdown.value;
        UpdateUIWithRoomShape();
    }

    /// <summary>
    /// This setter and the ones below only store the control's value in Variables.
    /// </summary>
    public void SetSpeed()
    {
        Variables.instance.RotationSpeed = SpeedSliderblock.GetValue();
    }

    public void SetOpacity()
    {
        Variables.instance.Opacity = OpacitySliderblock.GetValue();
    }

    public void ToggleAudio()
    {
        Variables.instance.AudioIsEnabled = AudioToggle.isOn;
    }

    public void ToggleLimitedTime()
    {
        Variables.instance.SessionIsTimed = SessionIsTimedToggle.isOn;
    }

    public void SetSessionDuration()
    {
        Variables.instance.SessionDuration = SessionDurationSliderblock.GetValue();
    }

    public void ToggleAutomaticInversion()
    {
        Variables.instance.AutomaticInversionIsEnabled = AutomaticInversionToggle.isOn;
    }

    public void SetInversionInterval()
    {
        Variables.instance.AutomaticInversionInterval = InversionIntervalSliderblock.GetValue();
    }

    public void SetHorizontalOrientation()
    {
        Variables.instance.HorizontalOrientation = HorizontalOrientationSliderblock.GetValue();
    }

    public void SetVerticalOrientation()
    {
        Variables.instance.VerticalOrientation = VerticalOrientationSliderblock.GetValue();
    }

    /// <summary>
    /// Preset 0 sets horizontal 0 and vertical 0, preset 1 sets 0 and 90, and preset 2 sets 90 and
    /// 0. Any other index leaves both sliders alone. Only the sliders are set here, not Variables.
    /// </summary>
    public void SetOrientationPreset()
    {
        // Reset à 0
        if (OrientationPresetDropdown.GetValue() == 0)
        {
            HorizontalOrientationSliderblock.SetValue(0);
            VerticalOrientationSliderblock.SetValue(0);
        }
        // Rotation expert de 90° : debout -> couché
        else if (OrientationPresetDropdown.GetValue() == 1)
        {
            HorizontalOrientationSliderblock.SetValue(0);
            VerticalOrientationSliderblock.SetValue(90);
        }
        // Rotation expert de 90° : couché -> debout
        else if (OrientationPresetDropdown.GetValue() == 2)
        {
            HorizontalOrientationSliderblock.SetValue(90);
            VerticalOrientationSliderblock.SetValue(0);
        }
    }

    public void SetStripesFrequency()
    {
        Variables.instance.StripesFrequency = StripesFrequencySliderblock.GetValue();
    }

    public void SetStarNumber()
    {
        // The cast drops the fraction: 7.9 stars becomes 7.
        Variables.instance.StarNumber = (int)StarNumberSliderblock.GetValue();
    }

    public void SetStarSize()
    {
        Variables.instance.StarSize = StarSizeSliderblock.GetValue();
    }

    public void SetLightSize()
    {
        Variables.instance.LightDiameter = LightSizeSliderblock.GetValue();
    }

    public void SetLightIntensity()
    {
        Variables.instance.LightIntensity = LightIntensitySliderblock.GetValue();
    }

    public void SetLightGaps()
    {
        Variables.instance.LightGapsAngle = LightGapsSliderblock.GetValue();
    }

    public void ToggleLightRoom()
    {
        Variables.instance.LightRoom = LightRoomToggle.isOn;
    }

    public void SetSphericRoomSize()
    {
        Variables.instance.SphericRoomSize = SphericRoomSizeSliderblock.GetValue();
    }

    public void SetWallFrontDistance()
    {
        Variables.instance.WallFrontDist = WallFrontDistanceSliderblock.GetValue();
    }

    public void SetWallLeftDistance()
    {
        Variables.instance.WallLeftDist = WallLeftDistanceSliderblock.GetValue();
    }

    public void SetWallRightDistance()
    {
        Variables.instance.WallRightDist = WallRightDistanceSliderblock.GetValue();
    }

    /// <summary>
    /// The flag is raised before activation, and activation is requested before RefreshInputFile is
    /// called on ActivatedCommunicationManager.
    /// </summary>
    public void SelectAndRefreshInputFile()
    {
        blockInitNeeded = true;
        CommunicationManagerActivator.instance.ActivateCommunicationManagerHandler();
        CommunicationManagerActivator.instance.ActivatedCommunicationManager.RefreshInputFile();
    }
}
