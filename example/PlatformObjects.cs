// The platform package's objects, as both scenes hold them. The managers, their
// devices in enum order (element 0 is NONE's, left empty) and StaticVR_Controller sit on the Variables
// object, which keeps itself across scene loads: the seat is found and initialised on the menu, before
// the start button shows, and goes on in the Exercice; a scene loaded again brings copies that destroy
// themselves (Singleton). Each screen has the side panel (UIManager with the state, settings, amplitude
// and feedback atoms) and the popups. The seat's usage is Optionnal: nothing starts it but
// RestartResearch, behind the retry button that its state atom shows only then.
using LorreNix.PlatformPackage;
using LorreNix.PlatformPackage.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static class PlatformObjects
{
    public static void AddToMenu(Transform canvas, Button startButton)
    {
        AddToExercice(canvas);
        // An overlay beside the start button, its first child showing while the button is hidden.
        var blocker = Make.Add<StartButtonBlocker>(canvas, "StartButtonBlocker");
        blocker.gameObject.AddComponent<RectTransform>();
        startButton.gameObject.AddComponent<RectTransform>();
        blocker.startButton = startButton.gameObject;
        Make.Label("StartBlocked", blocker.transform, "Please wait: the seat is being initialised", "Patientez : initialisation du siège");
    }

    public static void AddToExercice(Transform canvas)
    {
        Managers();
        Panel(canvas);
        Popups(canvas);
    }

    static void Managers()
    {
        // Filled while inactive, so that Awake finds every reference set, as when a scene loads.
        var variables = Object.FindObjectOfType<Variables>();
        var package = Make.Obj("PlatformPackage", variables != null ? variables.transform : null, false).transform;
        var motion = Make.Add<MotionVR_Manager>(package, "MotionVR_Manager");
        motion.usage = Usage.Optionnal;
        motion.dynamicPlatformDevices.Add(null);
        motion.dynamicPlatformDevices.Add(Make.Add<DynamicPlatformDevice_MotionSystem>(motion.transform, "MotionSystem"));
        motion.dynamicPlatformDevices.Add(Make.Add<DynamicPlatformDevice_MotionVR>(motion.transform, "MotionVR"));
        motion.dynamicPlatformDevices.Add(Make.Add<DynamicPlatformDevice_MotionVRPlus>(motion.transform, "MotionVRPlus"));
        var statics = Make.Add<StaticVR_Manager>(package, "StaticVR_Manager");
        statics.forcePlateDevices.Add(null);
        statics.forcePlateDevices.Add(Plates(statics.transform, "KPAD", new Vector2(0.4f, 0.6f), new Vector2(0.5f, 0)));
        statics.forcePlateDevices.Add(Plates(statics.transform, "MotionVRPlates", new Vector2(0.35f, 0.5f), new Vector2(0.45f, 0)));
        statics.forcePlateDevices.Add(Make.Add<ForcePlateDevice_AMTI>(statics.transform, "AMTI"));
        Make.Add<StaticVR_Controller>(package, "StaticVR_Controller");
        package.gameObject.SetActive(true);
    }

    // Two plates side by side: the size of one, and the offset from the left plate to the right one (m).
    static ForcePlateDevice_KFORCEPlates Plates(Transform parent, string name, Vector2 size, Vector2 space)
    {
        var plates = Make.Add<ForcePlateDevice_KFORCEPlates>(parent, name);
        plates._platformModelSettings = new ForcePlateDevice_Base.PlatformSetting { platformSize = size, platformSpace = space };
        plates._kalmanSettings = new ForcePlateDevice_Base.KalmanSettings();
        return plates;
    }

    static void Panel(Transform canvas)
    {
        // The manager first: its Start hides the sub-panels before theirs would read a missing device.
        var ui = Make.Add<UIManager>(canvas, "PlatformPanel");
        var t = ui.transform;
        ui.mainPanelRectTransform = ui.gameObject.AddComponent<RectTransform>();
        ui.OpenCloseButton = Make.Add<Button>(t, "PlatformsOpenClose");
        ui.ButtonArrowImage = Make.Add<RectTransform>(ui.OpenCloseButton.transform, "PlatformsArrow");

        var plates = Make.Add<Atom_StaticVRState>(t, "StaticVRState");
        Lights(plates.transform, "StaticVR", out plates.Connected, out plates.Searching, out plates.Disconnected, out plates.RetryButton);
        var seat = Make.Add<Atom_MotionVRState>(t, "MotionVRState");
        Lights(seat.transform, "MotionVR", out seat.Connected, out seat.Searching, out seat.Disconnected, out seat.RetryButton);
        var surge = Make.Add<Atom_MotionVRPlusState>(t, "MotionVRPlusState");
        Lights(surge.transform, "MotionVRPlus", out surge.Connected, out surge.Searching, out surge.Disconnected, out surge.RetryButton);
        // Its lights follow the seat only when MotionVRPlus is configured: until then "Not connected" alone.
        surge.Connected.SetActive(false); surge.Searching.SetActive(false);
        ui.StaticVRBlock = plates.gameObject;
        ui.MotionVRBlock = seat.gameObject;
        ui.MotionVRPlusBlock = surge.gameObject;

        ui.SubPanel = Make.Obj("PlatformSubPanel", t);
        ui.SubPanel_StaticVRBlock = Make.Obj("SubPanel_StaticVR", ui.SubPanel.transform);
        var s = ui.SubPanel_StaticVRBlock.transform;
        var feedback = Make.Add<Atom_StaticVRFeedback>(s, "StaticVRFeedback");
        feedback.WeightText = Make.Add<Text>(feedback.transform, "Weight");
        feedback.cursorLeft = Make.Add<RectTransform>(feedback.transform, "CoGLeft");
        feedback.cursorRight = Make.Add<RectTransform>(feedback.transform, "CoGRight");
        feedback.cursorGlobal = Make.Add<RectTransform>(feedback.transform, "CoG");
        feedback.TareButton = Make.Add<Button>(feedback.transform, "Tare");
        feedback.Background = Make.Add<Image>(feedback.transform, "FeedbackBackground");
        var sensitivity = Make.Add<Atom_StaticVRSettings>(s, "StaticVRSettings");
        sensitivity.SensitivityText = Make.Add<Text>(sensitivity.transform, "SensitivityText");
        sensitivity.Sensitivity = Make.Add<Slider>(sensitivity.transform, "Sensitivity");
        sensitivity.Sensitivity.minValue = 10;
        sensitivity.Sensitivity.maxValue = 300;

        ui.SubPanel_MotionVRBlock = Make.Obj("SubPanel_MotionVR", ui.SubPanel.transform);
        var m = ui.SubPanel_MotionVRBlock.transform;
        var settings = Make.Add<Atom_MotionVRSettings>(m, "MotionVRSettings");
        settings.Cursor = Make.Add<RectTransform>(settings.transform, "SeatCursor");
        settings.AllFactorsFeedback = Make.Add<UILineRenderer>(settings.transform, "SeatFactors");
        foreach (var side in new[] { "Rear", "Front", "Left", "Right", "Bottom", "Top" })
        {
            typeof(Atom_MotionVRSettings).GetField(side + "Text").SetValue(settings, Make.Add<Text>(settings.transform, "Factor" + side + "Text"));
            typeof(Atom_MotionVRSettings).GetField(side + "Slider").SetValue(settings, Make.Add<Slider>(settings.transform, "Factor" + side));
        }
        settings.ManualControlToggle = Make.Add<Toggle>(settings.transform, "ManualControl");
        settings.FlexibleModeToggle = Make.Add<Toggle>(settings.transform, "FlexibleMode");
        var amplitude = Make.Add<Atom_MotionVRGlobalAmplitude>(m, "MotionVRGlobalAmplitude");
        amplitude.AmplitudeText = Make.Add<Text>(amplitude.transform, "GlobalAmplitudeText");
        amplitude.Amplitude = Make.Add<Slider>(amplitude.transform, "GlobalAmplitude");
        Make.Obj("HandleLightMode", Make.Obj("Handle", Make.Obj("Handle Slide Area", amplitude.Amplitude.transform).transform).transform);
        amplitude.Presets = new Button[5];
        for (int i = 0; i < 5; i++)
            amplitude.Presets[i] = Make.Add<Button>(amplitude.transform, "Preset" + i * 25);
    }

    static void Lights(Transform atom, string device, out GameObject connected, out GameObject searching, out GameObject disconnected, out Button retry)
    {
        connected = Make.Label(device + "Connected", atom, "Connected", "Connecté").gameObject;
        searching = Make.Label(device + "Searching", atom, "Searching...", "Recherche...").gameObject;
        disconnected = Make.Label(device + "Disconnected", atom, "Not connected", "Non connecté").gameObject;
        retry = Make.Add<Button>(atom, device + "Retry");
    }

    static void Popups(Transform canvas)
    {
        var popups = Make.Add<PopupsManager>(canvas, "PlatformPopups");
        var t = popups.transform;
        popups.TareIssue = Make.Label("TareIssue", t, "Inconsistent weight: tare the plates", "Poids incohérent : faites la tare").gameObject;
        popups.WeightLabel = Make.Add<Text>(popups.TareIssue.transform, "TareIssueWeight");
        popups.ConnectionIssueStaticVR = Make.Label("ConnectionIssueStaticVR", t, "Force plates not connected", "Plateformes de force non connectées").gameObject;
        popups.ConnectionIssueMotionVR = Make.Label("ConnectionIssueMotionVR", t, "Seat not connected", "Siège non connecté").gameObject;
        popups.ConnectionIssueMotionVRPlus = Make.Label("ConnectionIssueMotionVRPlus", t, "Surge actuator not connected", "Vérin de poussée non connecté").gameObject;
        popups.EmergencyStop = Make.Label("EmergencyStop", t, "Emergency stop", "Arrêt d'urgence").gameObject;
        popups.MovetoRestPosition = Make.Label("MovetoRestPosition", t, "The seat is moving to its rest position", "Le siège rejoint sa position de repos").gameObject;
        popups.MovetoParkPosition = Make.Label("MovetoParkPosition", t, "The seat is moving to its park position", "Le siège rejoint sa position de parking").gameObject;
    }

}
