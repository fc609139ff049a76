// The Exercice scene, built in code from what its scripts read: the camera rig (orientation, tracking
// origin with the recentre, head camera with the target first, hands with their lasers), the
// environments in enum order under the turning object and the head-lock one, the planetarium's
// lights and room, the managers, the exercise controls wired to UIManagerExercice and Game, the
// session platform's handlers and the mirror-ball rig with its own controls. Variables comes from
// the Menu scene. More objects (the platform package's) can be added after Build, under Canvas.
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using static Make;
using P = ParameterUIComponentType;

public static class ExerciceScene
{
    public static Transform Canvas;
    public static Camera Head;

    public static void Build()
    {
        // Camera.main's grandparent is what RotationManager orients; its first child is the target.
        var origin = Obj("TrackingOrigin", Obj("Orientation").transform);
        origin.AddComponent<SteamVR_Recenter>();
        // At sets localPosition, so the head starts 1.7 up on y from the tracking origin, and the
        // hands start at 1.2, 0.2 to each side and 0.3 forward.
        var head = Obj("Head", origin.transform).At(0, 1.7f, 0);
        // Camera.main looks for an enabled camera with this tag, so without it the grandparent
        // lookup described above would find no camera.
        head.tag = "MainCamera";
        Head = head.AddComponent<Camera>();
        // Made before OpacityFilter so that it stays the head's child 0. Any child added to the
        // head ahead of it would become the target instead; it sits 2 forward on local z.
        Obj("Target", head.transform).At(0, 0, 2);
        // One material instance goes both to this renderer and to OpacityManager below, so a
        // colour change made through either reference shows on the filter. Its alpha of 1 makes it
        // opaque black at build.
        var filter = Mat("OpacityFilter", new Color(0, 0, 0, 1));
        Obj("OpacityFilter", head.transform).AddComponent<MeshRenderer>().material = filter;
        var left = Obj("LeftHand", origin.transform).At(-0.2f, 1.2f, 0.3f).AddComponent<SteamVR_Behaviour_Pose>();
        var right = Obj("RightHand", origin.transform).At(0.2f, 1.2f, 0.3f).AddComponent<SteamVR_Behaviour_Pose>();
        // The hands get fixed device indices, 1 for the left and 2 for the right, set after both
        // poses exist.
        left.deviceIndex = 1; right.deviceIndex = 2;

        // Templates that Instantiate copies, kept out of the scene as prefabs are.
        var prefabs = Obj("Prefabs", null, false).transform;
        // The Prefabs parent is inactive, so this template and the mirror spot made later never
        // show themselves.
        var lightPrefab = Obj("PlanetariumSpot", prefabs).AddComponent<Light>();

        // The managers start first, so that the chosen environment is shown before the controls fill it.
        var m = Obj("Managers");
        var em = m.AddComponent<EnvironmentManager>();
        var game = m.AddComponent<Game>();
        var rotation = m.AddComponent<RotationManager>();
        var input = m.AddComponent<InputManager>();
        var lights = m.AddComponent<LightManager>();
        var audio = m.AddComponent<AudioManager>();
        var opacity = m.AddComponent<OpacityManager>();
        // The AudioSource sits on the same Managers object as every manager above.
        audio.Source = m.AddComponent<AudioSource>();
        // Clip makes each clip 44100 × 60 samples, in stereo at 44100 Hz, so each lasts 60
        // seconds; no sample data is written into any of them.
        audio.MusicAudioClip = new[] { Clip("Music1"), Clip("Music2") };
        audio.ForestAudioClip = Clip("Forest");
        audio.SpaceAudioClip = Clip("Space");
        lights.SphereSkyBox = Mat("SphereSky", Color.white);
        lights.OptotreeSkyBox = Mat("OptotreeSky", Color.white);
        opacity.OpacityFilterMaterial = filter;
        opacity.FilterColor = Color.black;
        // The action is created with new here rather than looked up.
        input.laserAction = new SteamVR_Action_Boolean();
        input.leftController = left; input.rightController = right;
        // Both lasers start inactive, one under each hand.
        input.LaserPointerLeft = Obj("LaserLeft", left.transform, false);
        input.LaserPointerRight = Obj("LaserRight", right.transform, false);

        // The environments, in Variables.Environment order, under the turning object, under the one that
        // the head lock moves (the lock's release puts the latter back at the origin, unturned).
        var env = Obj("Environment", Obj("World").transform);
        // env's parent is World, so Asservissement goes on World, the object the head lock moves,
        // while RotationManager turns only Environment beneath it.
        env.transform.parent.gameObject.AddComponent<Asservissement>();
        rotation.Environment = env.transform;
        var e = env.transform;
        // The array order must match Variables.Environment, the same order that Enum.GetNames
        // gives the ghost dropdown below. Later lines reach into it by index: 1 for Barany's
        // stripes, 2 the sky, 3 the stars, 4 the station, 5 the planetarium. All six start
        // inactive.
        em.Environments = new[] { Obj("Sphere", e, false), Obj("Barany", e, false), Obj("Optotree", e, false), Obj("Optospace", e, false), Obj("Optostation", e, false), Obj("Planetarium", e, false) };
        em.Environments[0].AddComponent<MeshRenderer>().material = Mat("SphereTexture", Color.white);
        em.BaranyStripes = Mat("BaranyStripes", Color.white);
        // The stripes renderer and em.BaranyStripes share one material instance.
        Obj("Stripes", em.Environments[1].transform).AddComponent<MeshRenderer>().material = em.BaranyStripes;
        var sky = Obj("Sky", em.Environments[2].transform);
        var tod = sky.AddComponent<TOD_Sky>();
        // The Moon is parented to the transform read back from tod.Components.BillboardTransform,
        // so this assignment has to come first.
        tod.Components.BillboardTransform = Obj("Billboards", sky.transform).transform;
        Obj("Moon", tod.Components.BillboardTransform).AddComponent<TOD_Billboard>();
        sky.AddComponent<TOD_Animation>();
        Obj("Nebula", Obj("SpaceSky", em.Environments[3].transform).transform);
        em.OptospaceStars = Obj("Stars", em.Environments[3].transform).AddComponent<ParticleSystem>();
        Obj("Station", em.Environments[4].transform);
        // The lights end up two levels under the Planetarium environment, with PlanetariumPivot
        // between them.
        var planetarium = Obj("PlanetariumLights", Obj("PlanetariumPivot", em.Environments[5].transform).transform).AddComponent<PlanetariumLights>();
        planetarium.LightPrefab = lightPrefab.gameObject;
        // An empty list, not null, before any light exists.
        planetarium.Lights = new System.Collections.Generic.List<GameObject>();
        // A root object, outside the turning environment tree, and active from the start.
        em.OptostationSkybox = Obj("OptostationSkybox");

        // The planetarium's room: a sphere or three walls, as the menu's values left them.
        em.PlanetariumWalls = Obj("PlanetariumWalls");
        var walls = em.PlanetariumWalls.transform;
        // The sphere room starts inactive and the wall room active, so three walls show first.
        em.PlanetariumSphericRoom = Obj("SphericRoom", walls, false).transform;
        em.PlanetariumWallRoom = Obj("WallRoom", walls).transform;
        // The walls sit 3 forward and 2 to each side, the starting values of the wall sliders
        // below.
        em.PlanetariumWallFront = Obj("FrontWall", em.PlanetariumWallRoom).At(0, 0, 3).transform;
        em.PlanetariumWallLeft = Obj("LeftWall", em.PlanetariumWallRoom).At(-2, 0, 0).transform;
        em.PlanetariumWallRight = Obj("RightWall", em.PlanetariumWallRoom).At(2, 0, 0).transform;
        // The room light starts inactive, like the LightRoom switch that starts off.
        var roomLight = Obj("RoomLight", walls, false);
        roomLight.AddComponent<Light>();

        // The exercise controls.
        var ui = Obj("ExerciseCanvas").AddComponent<UIManagerExercice>();
        var c = Canvas = ui.transform;
        // Option index equals enum value. There is no listener, so changing it here calls nothing.
        ui.EnvironmentsGhostDropdown = Choice("EnvironmentGhost", c, System.Enum.GetNames(typeof(Variables.Environment)), null);
        ui.EnvironmentText = Obj("EnvironmentName", c).AddComponent<Text>();
        ui.PlayButton = Click("Play", c);
        ui.PauseButton = Click("Pause", c);
        // Only one of Play and Pause shows at a time: Pause starts hidden. Listeners run in the
        // order added, so each click calls SetPlay or SetPause first, then hides its own button
        // and shows the other.
        ui.PauseButton.gameObject.SetActive(false);
        ui.PlayButton.onClick.AddListener(ui.SetPlay);
        ui.PlayButton.onClick.AddListener(() => ui.PlayButton.gameObject.SetActive(false));
        ui.PlayButton.onClick.AddListener(() => ui.PauseButton.gameObject.SetActive(true));
        ui.PauseButton.onClick.AddListener(ui.SetPause);
        ui.PauseButton.onClick.AddListener(() => ui.PauseButton.gameObject.SetActive(false));
        ui.PauseButton.onClick.AddListener(() => ui.PlayButton.gameObject.SetActive(true));
        Label("PlayLabel", ui.PlayButton.transform, "Play", "Lecture");
        Label("PauseLabel", ui.PauseButton.transform, "Pause", "Pause");
        // The Close button is made inline: Click wires CloseApplication, and Label then gives it a
        // child text.
        Label("CloseLabel", Click("Close", c, game.CloseApplication).transform, "Close", "Fermer");

        // Range sets the value before adding the listener, so the starting 20 calls nothing at
        // build. Block's wrapper drops the slider value, so SetSpeed and the other block handlers
        // receive no argument.
        ui.SpeedSliderblock = Block("Speed", c, -50, 50, 20, false, ui.SetSpeed);
        ui.OpacitySliderblock = Block("Opacity", c, 0, 100, 100, false, ui.SetOpacity);
        // Switch also sets isOn before the listener, and these lambdas drop the bool, so each
        // click calls a toggle method no matter which way it went.
        ui.AudioToggle = Switch("Audio", c, true, on => ui.ToggleAudio());
        ui.AsservissementToggle = Switch("HeadLock", c, false, on => ui.SetAsservissement());
        ui.AutomaticInversionToggle = Switch("Reversal", c, false, on => ui.ToggleAutomaticInversion());
        ui.InversionIntervalSliderblock = Block("ReversalInterval", c, 1, 120, 30, true, ui.SetInversionInterval);
        // A display-only slider from 0 to 1 with no listener, made non-interactable.
        ui.InversionIntervalFeedbackSlider = Range("ReversalFeedback", c, 0, 1, 0, false, null);
        ui.InversionIntervalFeedbackSlider.interactable = false;
        ui.HorizontalOrientationText = Obj("HorizontalOrientation", c).AddComponent<Text>();
        ui.VerticalOrientationText = Obj("VerticalOrientation", c).AddComponent<Text>();
        ui.TimeText = Obj("Time", c).AddComponent<Text>();
        ui.ElapsedTimeGhostText = Obj("ElapsedTime", c).AddComponent<Text>();

        ui.UIDynamicComponents = new[] { Label("PlanetariumTitle", c, "Planetarium", "Planétarium").gameObject };
        ui.LightSizeSliderblock = Block("LightSize", c, 1, 90, 10, false, ui.SetLightSize);
        ui.LightGapsSliderblock = Block("LightGaps", c, 5, 90, 15, true, ui.SetLightGaps);
        ui.LightIntensitySliderblock = Block("LightIntensity", c, 0, 10, 2, false, ui.SetLightIntensity);
        // This switch passes its bool straight to roomLight.SetActive, so the room light follows
        // the switch without going through UIManagerExercice.
        ui.LightRoomToggle = Switch("LightRoom", c, false, roomLight.SetActive);
        // The dropdown sits on its own RoomShapeBlock child. Option 0 is Room and option 1 is
        // Sphere; the handler drops the index.
        ui.PlanetariumEnvironmentDropdown = Choice("RoomShape", Obj("RoomShapeBlock", c).transform, new[] { "Room", "Sphere" }, i => ui.SetRoomShape());
        ui.SphericRoomSizeSliderblock = Block("SphereSize", c, 0.5f, 5, 1, false, ui.SetSphericRoomSize);
        ui.WallFrontDistanceSliderblock = Block("WallFront", c, 0.5f, 10, 3, false, ui.SetWallFrontDistance);
        ui.WallRightDistanceSliderblock = Block("WallRight", c, 0.5f, 10, 2, false, ui.SetWallRightDistance);
        ui.WallLeftDistanceSliderblock = Block("WallLeft", c, 0.5f, 10, 2, false, ui.SetWallLeftDistance);

        // The popup starts hidden. When editing ends, its field calls ClampMark, and the typed
        // text is not passed on.
        ui.MarkingPopup = Obj("MarkingPopup", c, false);
        Label("MarkingText", ui.MarkingPopup.transform, "Comfort score (0 to 10)", "Note de confort (0 à 10)");
        ui.MarkingInputfield = Obj("Mark", ui.MarkingPopup.transform).AddComponent<InputField>();
        ui.MarkingInputfield.onEndEdit.AddListener(text => ui.ClampMark());

        var activator = Obj("CommunicationManagers");
        // Handlers makes one "<name>Link" child per environment. Each gets these ten common
        // bindings, with Environment alone as director, plus the planetarium's nine when the
        // environment is Planetarium: 19 bindings for Planetarium, 10 for Sphere.
        Handlers(activator.transform, new[]
        {
            Bind("Environment", ui.EnvironmentsGhostDropdown, P.DROPDOWN, true),
            Bind("Speed", ui.SpeedSliderblock, P.SLIDERBLOCK), Bind("Opacity", ui.OpacitySliderblock, P.SLIDERBLOCK),
            Bind("Audio", ui.AudioToggle, P.TOGGLE), Bind("HeadLock", ui.AsservissementToggle, P.TOGGLE),
            Bind("Reversal", ui.AutomaticInversionToggle, P.TOGGLE), Bind("ReversalInterval", ui.InversionIntervalSliderblock, P.SLIDERBLOCK),
            Bind("HorizontalOrientation", ui.HorizontalOrientationText, P.TEXT), Bind("VerticalOrientation", ui.VerticalOrientationText, P.TEXT),
            Bind("ElapsedTime", ui.ElapsedTimeGhostText, P.TEXT),
        }, en => en != Variables.Environment.Planetarium ? new ParameterBinding[0] : new[]
        {
            Bind("LightSize", ui.LightSizeSliderblock, P.SLIDERBLOCK), Bind("LightGaps", ui.LightGapsSliderblock, P.SLIDERBLOCK),
            Bind("LightIntensity", ui.LightIntensitySliderblock, P.SLIDERBLOCK), Bind("LightRoom", ui.LightRoomToggle, P.TOGGLE),
            Bind("RoomShape", ui.PlanetariumEnvironmentDropdown, P.DROPDOWN), Bind("SphereSize", ui.SphericRoomSizeSliderblock, P.SLIDERBLOCK),
            Bind("WallFront", ui.WallFrontDistanceSliderblock, P.SLIDERBLOCK), Bind("WallRight", ui.WallRightDistanceSliderblock, P.SLIDERBLOCK),
            Bind("WallLeft", ui.WallLeftDistanceSliderblock, P.SLIDERBLOCK),
        });
        // Added only after every handler child exists under it.
        activator.AddComponent<CommunicationManagerActivator>();

        // The head becomes the ball's eye, and the ball's spot template shares the inactive
        // Prefabs parent.
        MirrorBallRig(head.transform, prefabs);
        // Platform objects are added first, then report objects, both under Canvas.
        PlatformObjects.AddToExercice(c);
        ReportObjects.AddToExercice(c);
    }

    // The mirror-ball rig: the ball and its spots, the dome or box room they land on, and the rig's controls.
    static void MirrorBallRig(Transform eye, Transform prefabs)
    {
        // MirrorBall, MirrorRoom and MirrorCanvas are root objects, outside the turning
        // environment tree.
        var rig = Obj("MirrorBall");
        var ball = rig.AddComponent<MirrorBall>();
        var room = Obj("MirrorRoom").transform;
        // The box starts inactive and the dome active, matching m_sphere_wall set true below and
        // the dome-view switch starting on.
        var box = Obj("MirrorBox", room, false).transform;
        Obj("Front", box).At(0, 0, 2); Obj("Right", box).At(2, 0, 0); Obj("Left", box).At(-2, 0, 0);
        var dome = Obj("MirrorDome", room).transform;
        // The dome is scaled by 50 on every axis.
        dome.localScale = Vector3.one * 50;
        var panel = Obj("MirrorCanvas").transform;
        var domePanel = Obj("DomePanel", panel);
        var boxPanel = Obj("BoxPanel", panel, false);
        // ball.Angle receives only the chosen index of these string options. The 1 to 90 slider
        // beside it has no listener and is made non-interactable.
        var angles = Choice("MirrorAngle", panel, new[] { "5", "7", "10", "25", "45" }, ball.Angle);
        var angle = Range("MirrorAngleValue", panel, 1, 90, 5, true, null);
        angle.interactable = false;
        // Field finds private fields by name through reflection. If a name doesn't match, GetField
        // returns null and SetValue throws NullReferenceException, stopping Build.
        Make.Field(ball, "m_ball", Obj("Ball", Obj("BallPivot", rig.transform).transform).transform);
        Make.Field(ball, "m_ball_clone", Obj("BallClone", rig.transform).transform);
        Make.Field(ball, "m_ball_light", Obj("BallLight", rig.transform).AddComponent<Light>());
        Make.Field(ball, "m_light_model", Obj("MirrorSpot", prefabs).AddComponent<Light>().gameObject);
        Make.Field(ball, "m_cam_eye", eye);
        Make.Field(ball, "m_environment", room);
        Make.Field(ball, "m_cube_environment", box);
        Make.Field(ball, "m_sphere_environment", dome);
        Make.Field(ball, "m_sphereCanvas", domePanel);
        Make.Field(ball, "m_cubeCanvas", boxPanel);
        Make.Field(ball, "m_slider_angle", angle);
        Make.Field(ball, "m_drop_angle", angles);
        Make.Field(ball, "m_corners", Obj("Corners", room, false));
        // A public field, so it is set directly.
        ball.m_sphere_wall = true;

        Range("MirrorIntensity", panel, 0, 20, 10, false, ball.Intensity);
        Range("MirrorHole", panel, 0.5f, 20, 2, false, ball.HoleDiameter);
        Range("MirrorSpeed", panel, 0, 50, 5, false, ball.Speed);
        Click("MirrorBuild", panel, ball.SetBall);
        Click("MirrorH90", panel, ball.H90);
        Click("MirrorV90", panel, ball.V90);
        // The reset button calls RestRot and then ApplyInitRot, in that order.
        Click("MirrorResetTurn", panel, ball.RestRot, ball.ApplyInitRot);
        // Both view switches share this group, so switching one on turns the other off. The dome
        // view starts on.
        var views = panel.gameObject.AddComponent<ToggleGroup>();
        Switch("MirrorDomeView", panel, true, ball.Sphere).group = views;
        Switch("MirrorBoxView", panel, false, ball.Square).group = views;
        // The dome size slider sits under DomePanel and the wall sliders under BoxPanel, so hiding
        // a panel also hides its sliders.
        Range("MirrorDomeSize", domePanel.transform, 0.1f, 2, 0.5f, false, ball.ModifySphereEnvironment);
        Range("MirrorFront", boxPanel.transform, 0.5f, 5, 2, false, ball.FrontWall);
        Range("MirrorRight", boxPanel.transform, 0.5f, 5, 2, false, ball.RightWall);
        Range("MirrorLeft", boxPanel.transform, 0.5f, 5, 2, false, ball.LeftWall);
        Click("MirrorEnslave", panel, ball.Enslavment);
        Click("MirrorReverse", panel, ball.Reverse);
        Click("MirrorCorners", panel, ball.DisplayCorners);
    }
}
