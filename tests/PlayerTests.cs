/*
 * Runs the whole player in-process. PlayerSession gives each test instance its own empty temporary
 * working directory, resets the engine and loads the Menu scene. It offers Do to feed text
 * commands, plus helpers that look up scene objects by name. The player reads and writes gp.lock,
 * Input.json, Output.json and a version lock file in the working directory, so each session starts
 * without them, and Dispose restores the previous directory and deletes everything. PlayerTests
 * then walks the menu, the exercise, input devices, environments, files and localization end to
 * end.
 */
using System;
using System.IO;
using System.Linq;
using I2.Loc;
using LorreNix.PlatformPackage;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// A fresh start of the player, in a fresh working directory, acted through its commands.
public abstract class PlayerSession : IDisposable
{
    readonly string previous = Directory.GetCurrentDirectory();
    /// <summary>
    /// A new Guid per instance keeps sessions from seeing each other's files.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));

    protected PlayerSession()
    {
        Directory.CreateDirectory(dir);
        // From here on, relative paths used by the player and by the File calls below resolve
        // inside dir.
        Directory.SetCurrentDirectory(dir);
        Restart();
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previous);
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Restart keeps the current directory, so files left by earlier steps, such as lock files or
    /// Input.json, are still there for the next Menu load. The engine is reset before scenes are
    /// registered and Menu is loaded, and one step runs before returning.
    /// </summary>
    internal static void Restart()
    {
        Engine.Reset();
        Player.RegisterScenes();
        SceneManager.LoadScene("Menu");
        Engine.Step();
    }

    // Each command, then the frames it takes, as the player runs them.
    internal static void Do(params string[] lines)
    {
        foreach (var line in lines)
        {
            // A command returns the frames it needs. Math.Max runs at least one frame even when it
            // returns 0, and Release follows before the next command.
            Engine.Run(Math.Max(1, Player.Command(line)));
            Player.Release();
        }
    }

    internal static T Get<T>(string name) => Engine.Find(name).GetComponent<T>();
    internal static bool Shown(string name) => Engine.Find(name).activeInHierarchy;
    internal static string Text(string name) => Get<Text>(name).text;
    internal static float Value(string name) => Get<Slider>(name).value;
    internal static Variables V => Variables.instance;
}

// The menu, the exercise and their controls, from the start as the player builds it.
public class PlayerTests : PlayerSession
{
    [Fact]
    public void MenuSettingsAreStoredAndOrientationIsLockedForOptotree()
    {
        Do("toggle Barany on", "slider Speed -30", "slider Opacity 40", "toggle Audio off", "toggle Timed on", "slider Duration 600",
            "toggle Reversal on", "slider ReversalInterval 10", "dropdown OrientationPreset 1", "slider StripesFrequency 0.5",
            "slider StarNumber 120", "slider StarSize 2");
        Assert.Equal(Variables.Environment.Barany, V.CurrentEnvironment);
        Assert.Equal(1, Get<Dropdown>("EnvironmentGhost").value);
        Assert.Equal((-30f, 40f, false, true, 600f, true, 10f), (V.RotationSpeed, V.Opacity, V.AudioIsEnabled, V.SessionIsTimed, V.SessionDuration, V.AutomaticInversionIsEnabled, V.AutomaticInversionInterval));
        // OrientationPreset 1 sets horizontal to 0 and vertical to 90.
        Assert.Equal((0f, 90f, 0.5f, 120, 2f), (V.HorizontalOrientation, V.VerticalOrientation, V.StripesFrequency, V.StarNumber, V.StarSize));

        // Optotree forces vertical orientation to 0 and locks both orientation controls, so the 45
        // is ignored.
        Do("toggle Optotree on", "slider VerticalOrientation 45");
        Assert.Equal(0f, V.VerticalOrientation);
        Assert.False(Get<Slider>("VerticalOrientation").interactable);
        Assert.False(Get<Dropdown>("OrientationPreset").interactable);

        // Choosing the planetarium unlocks them again, so this 45 is kept.
        Do("toggle Planetarium on", "slider LightSize 20", "slider LightGaps 12", "slider LightIntensity 4", "toggle LightRoom on",
            "dropdown RoomShape 1", "slider SphereSize 2", "slider VerticalOrientation 45");
        Assert.Equal((20f, 12f, 4f, true, Variables.PlanetariumEnvironment.Sphere, 2f, 45f),
            (V.LightDiameter, V.LightGapsAngle, V.LightIntensity, V.LightRoom, V.CurrentPlanetariumEnvironment, V.SphericRoomSize, V.VerticalOrientation));
    }

    [Fact]
    public void StartOpensTheExerciseWithTheMenuValues()
    {
        Do("toggle Optospace on", "slider Speed 35", "slider Opacity 60", "click Start");
        Assert.Equal("Exercice", SceneManager.GetActiveScene().name);
        Assert.Equal("Optospace", Text("EnvironmentName"));
        Assert.Equal((35f, 60f), (Value("ExerciseCanvas/Speed"), Value("ExerciseCanvas/Opacity")));
        // For Optospace, only the fourth of the six environment objects is active.
        Assert.Equal(new[] { false, false, false, true, false, false }, Get<EnvironmentManager>("Managers").Environments.Select(e => e.activeSelf));
    }

    [Fact]
    public void TimedSessionCountsDownReversesAndClosesAtTheEnd()
    {
        // After 2 s of a 30 s session, Time shows 28 left and ElapsedTime shows 2, and the 5 s
        // reversal bar is at 2 / 5 = 0.4.
        Do("toggle Timed on", "slider Duration 30", "toggle Reversal on", "slider ReversalInterval 5", "click Start", "click Play", "wait 2");
        Assert.Equal(("28", "2"), (Text("Time"), Text("ElapsedTime")));
        Assert.Equal(0.4f, Value("ReversalFeedback"), 2);
        // At 5 s the first automatic reversal turns the default 20 into -20.
        Do("wait 3");
        Assert.Equal(-20f, V.RotationSpeed);
        // Space pauses and brings back the Play button. The second Space resumes, and 25 more
        // seconds reach the 30 s end, which returns to Menu.
        Do("press Space");
        Assert.False(Game.instance.isPlaying);
        Assert.True(Shown("Play"));
        Do("press Space", "wait 25");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void EnvironmentTurnsAtTheSpeedInTheChosenOrientation()
    {
        Do("slider VerticalOrientation 20", "slider HorizontalOrientation 10", "slider Speed 30", "click Start");
        // Vertical orientation goes to the x angle and horizontal orientation to z.
        Assert.Equal(0f, (Engine.Find("Orientation").transform.eulerAngles - new Vector3(20, 0, 10)).magnitude, 3);
        Do("click Play", "wait 1");
        Assert.Equal(30.5f, Engine.Find("Environment").transform.eulerAngles.y, 2);
        Do("press R");
        Assert.Equal(-30f, Value("ExerciseCanvas/Speed"));
    }

    [Fact]
    public void KeysStickTriggersAndLasersActLive()
    {
        Do("toggle Optospace on", "click Start");
        var head = Engine.Find("Head").transform;
        head.localPosition = new Vector3(0.5f, 1.7f, 0.5f);
        head.localEulerAngles = new Vector3(0, 30, 0);
        // Held keys change values over time: one second of UpArrow takes the speed from 20 to 30,
        // and half a second of Keypad4 takes horizontal orientation to 10.
        Do("press UpArrow 1", "press KeypadMinus 0.5", "press Keypad4 0.5", "press Q", "press W");
        Assert.Equal(30f, V.RotationSpeed, 3);
        Assert.Equal(75f, Value("ExerciseCanvas/Opacity"), 3);
        Assert.Equal("10", Text("HorizontalOrientation"));
        Assert.False(Shown("Target"));
        Assert.False(Engine.Find("Nebula").activeSelf);
        // The left trigger shows the Nebula again, and half a second of full right stick takes
        // opacity to its top of 100. A right laser press shows only the right beam.
        Do("axis TriggerLeft 1", "axis HorizontalRight 1", "wait 0.5", "axis HorizontalRight 0", "laser right down");
        Assert.True(Engine.Find("Nebula").activeSelf);
        Assert.Equal(100f, Value("ExerciseCanvas/Opacity"));
        Assert.True(Shown("LaserRight"));
        Assert.False(Shown("LaserLeft"));
        // Releasing hides the beam, and T resets the orientations to 0 horizontal and 90 vertical.
        Do("laser right up", "press T");
        Assert.False(Shown("LaserRight"));
        Assert.Equal(("0", "90"), (Text("HorizontalOrientation"), Text("VerticalOrientation")));
        // The recentre brings the head over the tracking origin's parent, looking along its forward.
        var local = Engine.Find("Orientation").transform.InverseTransformPoint(head.position);
        Assert.Equal(0f, new Vector2(local.x, local.z).magnitude, 3);
        // The origin cancels the head's 30° yaw: its local yaw is 330, and 330 + 30 - 360 = 0.
        Assert.Equal(0f, Engine.Find("TrackingOrigin").transform.localRotation.eulerAngles.y + 30 - 360, 3);
    }

    [Fact]
    public void EachEnvironmentSetsItsObjectsSkyLightSoundAndFilter()
    {
        // Set once in the menu, these values are read by every environment in the loop.
        Do("slider StripesFrequency 0.4", "slider StarNumber 80", "slider StarSize 3", "slider Opacity 50");
        foreach (var (env, sky, clip, ambient) in new[] { ("Sphere", "SphereSky", "Music", 86), ("Barany", "SphereSky", "Music", 86), ("Optotree", "OptotreeSky", "Forest", 255),
            ("Optospace", "SphereSky", "Music", 24), ("Optostation", null, "Space", 86), ("Planetarium", null, "Music", 0) })
        {
            Do("toggle " + env + " on", "click Start");
            Assert.Equal(sky, RenderSettings.skybox?.name);
            Assert.StartsWith(clip, Get<AudioSource>("Managers").clip.name);
            Assert.True(Get<AudioSource>("Managers").isPlaying);
            Assert.Equal(env == "Planetarium", Shown("PlanetariumWalls"));
            Assert.Equal(env == "Optostation", Shown("OptostationSkybox"));
            // With opacity at 50, the filter alpha is expected to be log base 200 of 100, about
            // 0.869.
            Assert.Equal(Mathf.Log(100, 200), Get<Renderer>("OpacityFilter").material.color.a, 4);
            // Ambient red is compared as a 0–255 value: 86, 255, 24 or 0, depending on the
            // environment.
            Assert.Equal(ambient, Mathf.RoundToInt(RenderSettings.ambientLight.r * 255));
            if (env == "Barany") Assert.Equal(0.4f, Get<Renderer>("Stripes").material.mainTextureScale.x);
            if (env == "Optospace") Assert.Equal((3f, 80), (Get<ParticleSystem>("Stars").main.startSize, Get<ParticleSystem>("Stars").main.maxParticles));
            // Close and a short wait bring back the Menu before the next environment is toggled.
            Do("click Close", "wait 0.05");
        }

        Do("toggle Optotree on", "click Start", "toggle Audio off");
        Assert.False(Get<AudioSource>("Managers").isPlaying);
        float yaw = Engine.Find("Billboards").transform.localEulerAngles.y;
        Do("wait 10");
        // Over 10 s the billboards turn 0.36°, that is 0.036° per second.
        Assert.Equal(0.36f, Engine.Find("Billboards").transform.localEulerAngles.y - yaw, 2);
    }

    [Fact]
    public void PlanetariumLightsAndRoomFollowTheExerciseControls()
    {
        Do("toggle Planetarium on", "click Start");
        var lights = Get<PlanetariumLights>("PlanetariumLights");
        // The default ring has 62 lights, the count a 15° gap gives. A 30° gap leaves 14, each
        // with the new intensity and spot angle.
        Assert.Equal(62, lights.Lights.Count);
        Do("slider LightIntensity 5", "slider LightSize 20", "slider LightGaps 30");
        Assert.Equal(14, lights.Lights.Count);
        Assert.All(lights.Lights, l => Assert.Equal((5f, 20f), (l.GetComponent<Light>().intensity, l.GetComponent<Light>().spotAngle)));
        Do("dropdown RoomShape 1", "slider SphereSize 2");
        Assert.True(Shown("SphericRoom"));
        Assert.Equal(Vector3.one * 2, Engine.Find("SphericRoom").transform.localScale);
        Do("dropdown RoomShape 0", "slider WallFront 5", "slider WallLeft 4", "slider WallRight 1", "toggle LightRoom on");
        Assert.False(Shown("SphericRoom"));
        // Wall distances become positions: front at z 5, left at x -4, right at x 1.
        Assert.Equal((5f, -4f, 1f), (Engine.Find("FrontWall").transform.position.z, Engine.Find("LeftWall").transform.position.x, Engine.Find("RightWall").transform.position.x));
        Assert.True(Shown("RoomLight"));
        Do("click Play", "wait 1");
        // In the planetarium, play turns PlanetariumPivot, about 20.33° after a second at the
        // default speed, while Environment stays at 0.
        Assert.Equal(20.33f, Engine.Find("PlanetariumPivot").transform.eulerAngles.y, 2);
        Assert.Equal(0f, Engine.Find("Environment").transform.eulerAngles.y);
    }

    [Fact]
    public void HeadLockParentsTheEnvironmentToTheCameraAndBack()
    {
        Do("click Start", "toggle HeadLock on");
        // HeadLock reparents World under Head, and H leaves it there.
        Assert.Equal("Head", Engine.Find("World").transform.parent.name);
        Do("press H");
        Assert.Equal("Head", Engine.Find("World").transform.parent.name);
        Do("click Play", "wait 1", "toggle HeadLock off");
        var world = Engine.Find("World").transform;
        // Unlocking returns World to the root at the origin with no rotation. The environment
        // inside it kept turning, reaching 20.67° after a second of play.
        Assert.Null(world.parent);
        Assert.Equal((Vector3.zero, Quaternion.identity), (world.position, world.rotation));
        Assert.Equal(20.67f, Engine.Find("Environment").transform.eulerAngles.y, 2);
    }

    [Fact]
    public void CloseReturnsToMenuOrWithTheLockAsksTheScoreAndQuits()
    {
        // Without gp.lock, Escape in the exercise goes back to Menu.
        Do("click Start", "press Escape", "wait 0.05");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // With gp.lock present, Close no longer returns to Menu. Space brings up the marking popup
        // with Play shown, the typed 15 is capped to 10, and Return quits.
        File.WriteAllText("gp.lock", "");
        Do("slider Speed 30", "click Start", "click Close", "press Space");
        Assert.True(Shown("MarkingPopup"));
        Assert.True(Shown("Play"));
        Do("input Mark 15");
        Assert.Equal("10", Get<InputField>("Mark").text);
        Assert.False(Engine.HasQuit);
        Do("press Return");
        Assert.True(Engine.HasQuit);
        // Quitting writes Output.json: its result parameter carries the mark, and its Speed
        // parameter holds 30 as a double.
        var output = CommunicationManager.ImportClass("Output.json", typeof(CommunicationSettings), false) as CommunicationSettings;
        var parameters = output.Settings.SessionParametersManager.ParameterManager.Parameters.Values;
        var note = parameters.Single(p => p.ParameterType == AParameter.Type.RESULTPARAMETER);
        Assert.Equal(("Comfort note", "10"), (note.Name["English"], note.Content));
        Assert.Equal(30.0, parameters.Single(p => p.Id == "Speed").Content);
    }

    [Fact]
    public void InputFileWrittenFromTheMenuChoosesTheEnvironmentNextTime()
    {
        // RefreshInput writes Input.json for the chosen environment and activates OptostationLink.
        Do("toggle Optostation on", "click RefreshInput");
        Assert.True(File.Exists("Input.json"));
        Assert.Equal("OptostationLink", CommunicationManagerActivator.instance.ActivatedCommunicationManager.name);
        // With gp.lock present, the next start in the same directory reads Input.json and
        // preselects Optostation.
        File.WriteAllText("gp.lock", "");
        Restart();
        Assert.Equal(Variables.Environment.Optostation, V.CurrentEnvironment);
        Assert.True(Get<Toggle>("Optostation").isOn);
        Do("click Start");
        Assert.Equal("Optostation", Text("EnvironmentName"));
    }

    [Fact]
    public void UpdateNoticeShowsOncePerVersion()
    {
        // The first start shows the notice and leaves 1.0.0.lock. A restart in the same directory
        // finds that file and keeps the notice hidden.
        Assert.True(Shown("UpdateNotice"));
        Assert.True(File.Exists("1.0.0.lock"));
        Restart();
        Assert.False(Shown("UpdateNotice"));
    }

    [Fact]
    public void WindowPlacementFailsHereIsLoggedAndTheMenuGoesOn()
    {
        // Console output is captured only around Restart and restored in finally, so a failing
        // Restart cannot leave it redirected.
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { Restart(); }
        finally { Console.SetOut(output); }
        // The window placement failure, a native entry point or library not found, is logged, and
        // the menu still opens the exercise.
        Assert.Matches(@"Exception: System\.(EntryPointNotFound|DllNotFound)Exception", log.ToString());
        Do("click Start");
        Assert.Equal("Exercice", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MirrorBallBuildsItsSpotsTurnsAndSwitchesRooms()
    {
        Do("click Start");
        var ball = Get<MirrorBall>("MirrorBall");
        // The default build has 614 spots. Angle index 2 gives 10° and 146 spots, each light
        // taking the intensity and, as its spot angle, the hole size.
        Assert.Equal(614, Engine.Find("Ball").transform.childCount);
        Do("dropdown MirrorAngle 2", "slider MirrorIntensity 4", "slider MirrorHole 6", "click MirrorBuild");
        Assert.Equal(10f, Value("MirrorAngleValue"));
        Assert.Equal(146, Engine.Find("Ball").transform.childCount);
        Assert.Equal((4f, 6f), (Get<Light>("MirrorSpot(Clone)").intensity, Get<Light>("MirrorSpot(Clone)").spotAngle));
        Do("click MirrorH90");
        Assert.Equal(90f, Engine.Find("MirrorBall").transform.eulerAngles.x, 3);
        Do("click MirrorResetTurn");
        Assert.Equal(Quaternion.identity, Engine.Find("MirrorBall").transform.rotation);
        Do("toggle MirrorBoxView on", "slider MirrorFront 3", "slider MirrorLeft 1");
        Assert.True(Shown("MirrorBox") && !Shown("MirrorDome"));
        // In box view the ball sits at z -2, the front wall at the slider's 3, and the left wall
        // at x -1.
        Assert.Equal((-2f, 3f, -1f), (Engine.Find("MirrorBall").transform.position.z, Engine.Find("Front").transform.position.z, Engine.Find("Left").transform.position.x));
        Do("toggle MirrorDomeView on", "slider MirrorDomeSize 1", "click MirrorEnslave", "click MirrorReverse", "click MirrorCorners");
        // Dome size 1 gives a scale of 100. Enslave parents the room to Head, Reverse sets
        // m_reverse to -1, and Corners shows the corners.
        Assert.Equal(Vector3.one * 100, Engine.Find("MirrorDome").transform.localScale);
        Assert.Equal("Head", Engine.Find("MirrorRoom").transform.parent.name);
        Assert.Equal(-1f, ball.m_reverse);
        Assert.True(Shown("Corners"));
    }

    [Fact]
    public void TextsFollowTheCurrentLanguage()
    {
        // The language is set before Restart so the menu texts load in French, and reset in
        // finally so later tests see English.
        LocalizationManager.CurrentLanguage = "French";
        try
        {
            Restart();
            Assert.Equal("Démarrer", Text("StartLabel"));
            Do("click Start");
            Assert.Equal("Fermer", Text("CloseLabel"));
        }
        finally { LocalizationManager.CurrentLanguage = "English"; }
        // With English current, GetTranslation returns "Feedback", not the second argument.
        Assert.Equal("Feedback", TranslateText.GetTranslation("Feedback", "Retour"));
    }
}
