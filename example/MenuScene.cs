// The Menu scene, built in code from what its scripts read: the settings carrier (Variables), the
// menu's controls wired to UIManagerMenu, the start button to MainMenu, the update notice, the window
// placement and the session platform's handlers. More objects (the platform package's) can be added
// after Build, under Canvas, or on StartButton.
using LorreNix.Menu;
using LorreNix.Parameters;
using UnityEngine;
using UnityEngine.UI;
using static Make;
using P = ParameterUIComponentType;

/// <summary>
/// Each Build call adds a complete new set of menu objects. Canvas and StartButton stay null until
/// Build has run.
/// </summary>
public static class MenuScene
{
    public static Transform Canvas;
    public static Button StartButton;

    public static void Build()
    {
        // First, so that it is awake before the activator reads the input file into it.
        var v = Obj("Variables").AddComponent<Variables>();
        // These defaults equal the starting values of the matching sliders below, so settings and
        // controls agree before any input: speed 20, opacity 100, duration 300, interval 30,
        // stripes 0.1, stars 500 and size 1, lights 2, 10 and 15, sphere 1, walls 3, 2 and 2.
        v.RotationSpeed = 20; v.Opacity = 100; v.AudioIsEnabled = true;
        v.SessionDuration = 300; v.AutomaticInversionInterval = 30;
        v.StripesFrequency = 0.1f; v.StarNumber = 500; v.StarSize = 1;
        v.LightIntensity = 2; v.LightDiameter = 10; v.LightGapsAngle = 15;
        v.SphericRoomSize = 1; v.WallFrontDist = 3; v.WallLeftDist = 2; v.WallRightDist = 2;

        Obj("Fullscreen").AddComponent<ApplyFullscreen>();
        var main = Obj("MainMenu").AddComponent<MainMenu>();
        // The version string MainMenu carries, also handed to UpdateNotificationManager through
        // update.MainMenu.
        main.softwareVersion = "1.0.0";

        var ui = Obj("MenuCanvas").AddComponent<UIManagerMenu>();
        var c = Canvas = ui.transform;
        Label("Title", c, "Optokinetic stimulation", "Stimulation optocinétique");

        // The toggle group's children follow Variables.Environment; the ghost dropdown is the session platform's.
        var names = System.Enum.GetNames(typeof(Variables.Environment));
        ui.EnvironmentsToggleGroup = Obj("Environments", c).transform;
        var group = ui.EnvironmentsToggleGroup.gameObject.AddComponent<ToggleGroup>();
        // One toggle per enum name, in enum order, so a toggle's index is its environment's value.
        // Only the first starts on.
        for (int i = 0; i < names.Length; i++)
        {
            // C# shares one loop variable i across every iteration. If each lambda captured i, all
            // six toggles would call SetEnvironment(6) after the loop ended; copying to id keeps
            // each index.
            int id = i;
            // Switch sets isOn before the listener, so the first toggle starting on doesn't call
            // SetEnvironment. The on check keeps a toggle that turns off from calling it.
            Switch(names[i], ui.EnvironmentsToggleGroup, i == 0, on => { if (on) ui.SetEnvironment(id); }).group = group;
        }
        // The ghost dropdown passes its index straight to SetEnvironment, the same path the
        // toggles take.
        ui.EnvironmentsGhostDropdown = Choice("EnvironmentGhost", c, names, ui.SetEnvironment);

        ui.SpeedSliderblock = Block("Speed", c, -50, 50, 20, false, ui.SetSpeed);
        ui.OpacitySliderblock = Block("Opacity", c, 0, 100, 100, false, ui.SetOpacity);
        ui.AudioToggle = Switch("Audio", c, true, on => ui.ToggleAudio());
        ui.SessionIsTimedToggle = Switch("Timed", c, false, on => ui.ToggleLimitedTime());
        // Whole numbers from 30 to 3600, starting at 300.
        ui.SessionDurationSliderblock = Block("Duration", c, 30, 3600, 300, true, ui.SetSessionDuration);
        ui.AutomaticInversionToggle = Switch("Reversal", c, false, on => ui.ToggleAutomaticInversion());
        ui.InversionIntervalSliderblock = Block("ReversalInterval", c, 1, 120, 30, true, ui.SetInversionInterval);

        var preset = Choice("OrientationPreset", c, new[] { "Reset", "Lying", "Side" }, i => ui.SetOrientationPreset());
        // A DropdownBlock on the dropdown's own object, pointed back at it. The binding uses this
        // block with the DROPDOWNBLOCK kind, not the plain dropdown.
        ui.OrientationPresetDropdown = preset.gameObject.AddComponent<DropdownBlock>();
        ui.OrientationPresetDropdown.Dropdown_AttachedDropdown = preset;
        // Both orientation blocks run from -180 to 180 in whole numbers, starting at 0.
        ui.HorizontalOrientationSliderblock = Block("HorizontalOrientation", c, -180, 180, 0, true, ui.SetHorizontalOrientation);
        ui.VerticalOrientationSliderblock = Block("VerticalOrientation", c, -180, 180, 0, true, ui.SetVerticalOrientation);

        ui.StripesFrequencySliderblock = Block("StripesFrequency", c, 0.01f, 1, 0.1f, false, ui.SetStripesFrequency);
        ui.StarNumberSliderblock = Block("StarNumber", c, 0, 2000, 500, true, ui.SetStarNumber);
        ui.StarSizeSliderblock = Block("StarSize", c, 0.1f, 5, 1, false, ui.SetStarSize);

        ui.LightSizeSliderblock = Block("LightSize", c, 1, 90, 10, false, ui.SetLightSize);
        ui.LightGapsSliderblock = Block("LightGaps", c, 5, 90, 15, true, ui.SetLightGaps);
        ui.LightIntensitySliderblock = Block("LightIntensity", c, 0, 10, 2, false, ui.SetLightIntensity);
        ui.LightRoomToggle = Switch("LightRoom", c, false, on => ui.ToggleLightRoom());
        ui.PlanetariumEnvironmentDropdown = Choice("RoomShape", Obj("RoomShapeBlock", c).transform, new[] { "Room", "Sphere" }, i => ui.SetRoomShape());
        ui.SphericRoomSizeSliderblock = Block("SphereSize", c, 0.5f, 5, 1, false, ui.SetSphericRoomSize);
        ui.WallFrontDistanceSliderblock = Block("WallFront", c, 0.5f, 10, 3, false, ui.SetWallFrontDistance);
        ui.WallRightDistanceSliderblock = Block("WallRight", c, 0.5f, 10, 2, false, ui.SetWallRightDistance);
        ui.WallLeftDistanceSliderblock = Block("WallLeft", c, 0.5f, 10, 2, false, ui.SetWallLeftDistance);

        Click("RefreshInput", c, ui.SelectAndRefreshInputFile);
        // Kept in StartButton so that PlatformObjects.AddToMenu can reach it.
        StartButton = Click("Start", c, main.StartExercice);
        Label("StartLabel", StartButton.transform, "Start", "Démarrer");

        // The notice starts hidden, and its OK button hides it again.
        var notice = Obj("UpdateNotice", c, false);
        Label("NoticeText", notice.transform, "New version: see what changed.", "Nouvelle version : voir les changements.");
        Click("NoticeOk", notice.transform, () => notice.SetActive(false));
        var update = main.gameObject.AddComponent<UpdateNotificationManager>();
        update.NotificationPopUp = notice;
        update.MainMenu = main;

        var activator = Obj("CommunicationManagers");
        // Eleven common bindings for each environment, with Environment alone as director. Barany
        // adds one, Optotree and Optospace add two, Planetarium adds nine, and any other adds
        // none: Barany gets 12, Optospace 13, Planetarium 20 and Sphere 11.
        Handlers(activator.transform, new[]
        {
            Bind("Environment", ui.EnvironmentsGhostDropdown, P.DROPDOWN, true),
            Bind("Speed", ui.SpeedSliderblock, P.SLIDERBLOCK), Bind("Opacity", ui.OpacitySliderblock, P.SLIDERBLOCK),
            Bind("Audio", ui.AudioToggle, P.TOGGLE), Bind("Timed", ui.SessionIsTimedToggle, P.TOGGLE),
            Bind("Duration", ui.SessionDurationSliderblock, P.SLIDERBLOCK), Bind("Reversal", ui.AutomaticInversionToggle, P.TOGGLE),
            Bind("ReversalInterval", ui.InversionIntervalSliderblock, P.SLIDERBLOCK), Bind("OrientationPreset", ui.OrientationPresetDropdown, P.DROPDOWNBLOCK),
            Bind("HorizontalOrientation", ui.HorizontalOrientationSliderblock, P.SLIDERBLOCK), Bind("VerticalOrientation", ui.VerticalOrientationSliderblock, P.SLIDERBLOCK),
        }, e =>
            e == Variables.Environment.Barany ? new[] { Bind("StripesFrequency", ui.StripesFrequencySliderblock, P.SLIDERBLOCK) }
            : e == Variables.Environment.Optotree || e == Variables.Environment.Optospace ? new[] { Bind("StarNumber", ui.StarNumberSliderblock, P.SLIDERBLOCK), Bind("StarSize", ui.StarSizeSliderblock, P.SLIDERBLOCK) }
            : e == Variables.Environment.Planetarium ? new[]
            {
                Bind("LightSize", ui.LightSizeSliderblock, P.SLIDERBLOCK), Bind("LightGaps", ui.LightGapsSliderblock, P.SLIDERBLOCK),
                Bind("LightIntensity", ui.LightIntensitySliderblock, P.SLIDERBLOCK), Bind("LightRoom", ui.LightRoomToggle, P.TOGGLE),
                Bind("RoomShape", ui.PlanetariumEnvironmentDropdown, P.DROPDOWN), Bind("SphereSize", ui.SphericRoomSizeSliderblock, P.SLIDERBLOCK),
                Bind("WallFront", ui.WallFrontDistanceSliderblock, P.SLIDERBLOCK), Bind("WallRight", ui.WallRightDistanceSliderblock, P.SLIDERBLOCK),
                Bind("WallLeft", ui.WallLeftDistanceSliderblock, P.SLIDERBLOCK),
            }
            : new ParameterBinding[0]);
        // Added only after every handler child exists under it.
        activator.AddComponent<CommunicationManagerActivator>();
        // Gets the start button so that the platform's blocker can sit beside it.
        PlatformObjects.AddToMenu(c, StartButton);
    }
}
