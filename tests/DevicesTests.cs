using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using LorreNix.PlatformPackage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A session over the device stand-ins (stubs/devices, built with gcc), from the start as the player
// builds it, in real time. The process needs the shim preloaded (README, "Build and test"). Each test
// has its own plate links (/dev/ttyUSBn).
public abstract class DeviceSession : PlayerSession, IDisposable
{
    protected class Device
    {
        public Process Process;
        public readonly List<string> Lines = new List<string>();
        public string Last(string text) { lock (Lines) return Lines.LastOrDefault(l => l.Contains(text)); }
    }

    static readonly string Sources = Folder();
    static string Folder([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "../stubs/devices"));

    [DllImport("libc")] static extern int kill(int pid, int signal);

    readonly List<Device> devices = new List<Device>();
    /// <summary>
    /// The configuration path as it was before the session, kept so that Dispose can restore it.
    /// </summary>
    readonly string path = PlatformsConfiguration.path, dir;
    /// <summary>
    /// An even number from 100 to 978, since Next(50, 490) gives 50 to 489; the plates use
    /// ttyUSB{port} and ttyUSB{port + 1}, so two sessions with different numbers never share a
    /// link.
    /// </summary>
    readonly int port = new System.Random().Next(50, 490) * 2;
    protected Device seat, plates;

    protected DeviceSession()
    {
        // The home folder is read before XDG_DATA_HOME is changed, and the path is read again
        // after. On Unix, .NET takes LocalApplicationData from XDG_DATA_HOME, so the old folder
        // prefix of the path is swapped for dir/data. This needs the saved path to start with that
        // old folder, or Substring cuts it in the wrong place. The singleton is cleared so that
        // the next read uses the new path.
        dir = Directory.GetCurrentDirectory();
        string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir + "/data");
        PlatformsConfiguration.path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + path.Substring(home.Length);
        PlatformsConfiguration.Singleton = null;
    }

    // Quits as the application does (the seat parks, the plates close), then stops the stand-ins.
    public new void Dispose()
    {
        // Asks to quit every 10 ms for up to 15 s, because quitting can take several frames (the
        // seat parks first). If the time runs out the loop just ends, with no assertion.
        for (var clock = Stopwatch.StartNew(); !Engine.HasQuit && clock.Elapsed.TotalSeconds < 15; Thread.Sleep(10))
        {
            Application.Quit();
            Engine.Step();
        }
        foreach (var d in devices)
        {
            // Closing standard input can throw IOException if the process has already gone, and
            // that is ignored. After SIGTERM, a process still running 5 s later is killed.
            try { d.Process.StandardInput.Close(); } catch (IOException) { }
            kill(d.Process.Id, 15);
            if (!d.Process.WaitForExit(5000)) d.Process.Kill();
        }
        Engine.Reset();
        PlatformsConfiguration.Singleton = null;
        PlatformsConfiguration.path = path;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        // The class names IDisposable itself, so a call through that interface reaches this method
        // and not the hidden base one; base.Dispose is then called by hand.
        base.Dispose();
    }

    // platforms.cfg choosing the devices, then both stand-ins as asked, then the player's start.
    protected void Start(DynamicPlatformDevice chair, ForcePlateDevice plate, string loads = null)
    {
        // The preloaded library shows up in this process's memory maps; without it, the test fails
        // at once with the setup hint.
        Assert.True(File.ReadAllText("/proc/self/maps").Contains("ptyshim"), "the tests need LD_PRELOAD=.../ptyshim.so (README, Build and test)");
        Directory.CreateDirectory(Path.GetDirectoryName(PlatformsConfiguration.path));
        // Every baseline is 0 and the device choices are written as their enum numbers, so the
        // player starts untared with the devices asked for.
        File.WriteAllText(PlatformsConfiguration.path, "{ \"leftBaseline\": { \"frontLeft\": 0 }, \"rightBaseline\": { \"frontLeft\": 0 }, " +
            $"\"forcePlateDevice\": {(int)plate}, \"dynamicPlatformDevice\": {(int)chair} }}");
        if (chair != DynamicPlatformDevice.NONE) seat = Run("seat", "'\\\\.\\COM8'");
        // loads holds eight numbers, the left plate's four sensors and then the right's; with no
        // loads, no plates process is started.
        if (loads != null) plates = Run("plates", $"/dev/ttyUSB{port} /dev/ttyUSB{port + 1} {loads}");
        Restart();
    }

    // A stand-in built into the test's folder and started there.
    Device Run(string name, string arguments)
    {
        // Compiled with -O2 into the test's folder, with up to 60 s allowed; a timeout or a
        // non-zero exit fails the test.
        using (var gcc = Process.Start("gcc", $"-O2 -o {dir}/{name}.exe {Sources}/{name}.c"))
            Assert.True(gcc.WaitForExit(60000) && gcc.ExitCode == 0, "gcc " + name);
        var d = new Device { Process = new Process { StartInfo = new ProcessStartInfo(Path.Combine(dir, name + ".exe"), arguments)
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir } } };
        // Output arrives on a thread-pool thread, so each line is added under the same lock that
        // Last takes.
        d.Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (d.Lines) d.Lines.Add(e.Data); };
        d.Process.Start();
        d.Process.BeginOutputReadLine();
        devices.Add(d);
        Until(() => d.Last(" -> ") != null, 10, name + " started");
        return d;
    }

    // Frames in real time until done (the devices run on their own threads and clocks), then one more
    // frame: a device's state can change between two behaviours' Updates of the frame that showed it.
    protected static void Until(Func<bool> done, double seconds, string what)
    {
        // The time limit is asserted inside the loop, so a condition that never holds fails the
        // test with "what within N s" and does not hang.
        for (var clock = Stopwatch.StartNew(); !done(); Thread.Sleep(10))
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, what + " within " + seconds + " s");
            Engine.Step();
        }
        Engine.Step();
    }
}

// The seat, the plates, their panels and the configuration over the device stand-ins; then the
// seat's and the plates' rules.
public class DevicesTests : DeviceSession
{
    // The seat's last decoded command: the four cylinders (FFFF = 0.2 m), within 2 steps, CRC checked.
    bool Cylinders(params int[] expected)
    {
        // Takes the third to sixth words of the last "cylinders" line and allows each to differ
        // from the expected value by 2. For example, with values 34901 34899 47019 47020 and
        // expected 34900 34900 47019 47019, the differences are 1, 1, 0 and 1, so the check
        // passes. A line without "crc ok" at its end never matches, and a non-numeric word in
        // those places throws.
        string line = seat.Last("cylinders");
        return line != null && line.EndsWith("crc ok") && line.Split(' ').Skip(2).Take(4).Select(int.Parse).Zip(expected, (a, b) => Math.Abs(a - b) <= 2).All(x => x);
    }

    /// <summary>
    /// Reads an instance field of any visibility by name; GetField gives null for an unknown name,
    /// so GetValue then throws.
    /// </summary>
    static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    /// <summary>
    /// Pass null as o for a static method; GetMethod throws if the name is overloaded.
    /// </summary>
    static object Call(Type type, object o, string name, params object[] args) =>
        type.GetMethod(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
    static bool Near(Vector2 v, float x, float y) => Math.Abs(v.x - x) < 0.01f && Math.Abs(v.y - y) < 0.01f;

    [Fact]
    public void SeatIsInitialisedDrivenFromEverySourceAndParkedAtQuit()
    {
        // Both plates heavier at the front: centre of gravity (0, 0.5).
        Start(DynamicPlatformDevice.MotionVR, ForcePlateDevice.KPAD, "15 15 5 5 15 15 5 5");
        // The plates must be running before the seat is started, since flexible mode later drives
        // the seat from them.
        Until(() => StaticVR_Manager.GetState() == State.Running, 15, "plates found");
        // The seat stays disabled until the retry button is clicked.
        Assert.Equal(State.Disabled, MotionVR_Manager.GetState());

        Do("click MotionVRRetry");
        // 40959 is 0.125 m of the 0.2 m that FFFF stands for (0.125 / 0.2 * 65535), which is the
        // neutral length checked in SeatRules.
        Until(() => seat.Last("init speed 1311 (0.020) crc ok") != null && Cylinders(40959, 40959, 40959, 40959), 10, "slow speed, neutral");
        Until(() => MotionVR_Manager.GetState() == State.Running, 15, "seat running");
        // The seat first starts at speed 1311, which prints as 0.020, and is set to full speed
        // 65535 once it is running.
        Assert.NotNull(seat.Last("init speed 65535 (1.000) crc ok"));

        // Factors 0.25 by default; the raw command has none (and full pitch is clamped).
        MotionVR_Manager.SendModifiers(new LogicalModifiers(1, 0, 0));
        Until(() => Cylinders(34900, 34900, 47019, 47019), 5, "pitch 0.25");
        MotionVR_Manager.SendRawModifiers(new LogicalModifiers(-1, 0, 0));
        // With no factor applied, one cylinder pair is at the clamped top of 64513, below 65535,
        // and the other is at 16384, which is 0.05 m.
        Until(() => Cylinders(64513, 64513, 16384, 16384), 5, "pitch -1");

        Do("toggle ManualControl on", "axis Horizontal 1");
        // The stick's roll goes through the default 0.25 factor, so the values match the pitch
        // case, but on diagonal cylinder pairs.
        Until(() => Cylinders(34900, 47019, 47019, 34900), 5, "roll 0.25 from the stick");
        Do("slider FactorRight 1");
        Until(() => Cylinders(16384, 64513, 64513, 16384), 5, "roll 1");
        Do("click Preset50");
        // The wait also covers GlobalAmplitude becoming interactable, since the next step moves
        // that slider.
        Until(() => Cylinders(28807, 53111, 53111, 28807) && Get<Slider>("GlobalAmplitude").interactable, 10, "every factor at 0.5");
        Do("slider GlobalAmplitude 0.25");
        Until(() => Cylinders(34900, 47019, 47019, 34900), 5, "global amplitude 0.25");

        Do("toggle ManualControl off", "toggle FlexibleMode on");
        // With the CoG at y 0.5 and the default factor of 0.25, the plates give a pitch of 0.125.
        Until(() => Cylinders(37932, 37932, 43987, 43987), 10, "pitch 0.125 from the plates");

        Application.Quit();
        Until(() => Engine.HasQuit, 15, "parked, then quit");
        List<string> lines;
        lock (seat.Lines) lines = seat.Lines.ToList();
        // Parking runs at slow speed; the command right after the last slow-speed init must be the
        // park position, 512 on every cylinder.
        int park = lines.FindLastIndex(l => l.Contains("init speed 1311"));
        Assert.Contains("cylinders 512 512 512 512", lines[park + 1]);
        Assert.Null(Field(MotionVR_Manager.CurrentDynamicPlatformDevice, "_serialPort"));
    }

    [Fact]
    public void PlatesAreFoundByNameWeighedLostFoundAgainAndClosedAtQuit()
    {
        // Left: 40 kg, centred; right: 60 kg, all on its right side, three quarters at the front.
        Start(DynamicPlatformDevice.NONE, ForcePlateDevice.KPAD, "10 10 10 10 0 45 0 15");
        Until(() => StaticVR_Manager.GetState() == State.Running, 15, "plates found");
        Assert.NotNull(plates.Last("left name asked"));
        Assert.NotNull(plates.Last("right stream started"));
        var device = (ForcePlateDevice_KFORCEPlates)StaticVR_Manager.CurrentForcePlateDevice;
        // The eight loads fit the order front-left, front-right, rear-left, rear-right for each
        // plate: front 10+10+45=65, rear 10+10+15=35, left 40, right 60.
        Until(() => Math.Abs(StaticVR_Manager.GetWeight() - 100) < 0.1f && Near(StaticVR_Manager.GetCoG(), 0.378f, 0.3f), 10, "100 kg at (0.378, 0.3)");
        float[] weights = new[] { WeightFlag.Front, WeightFlag.Rear, WeightFlag.Left, WeightFlag.Right }.Select(device.GetWeight).ToArray();
        Assert.True(weights.Zip(new[] { 65f, 35f, 40f, 60f }, (a, b) => Math.Abs(a - b) < 0.2f).All(x => x), string.Join(" ", weights));

        plates.Process.StandardInput.WriteLine("stop left");
        // Stopping the left plate's stream must show as ConnectionLost, and starting it again must
        // lead back to Running without a restart.
        Until(() => StaticVR_Manager.GetState() == State.ConnectionLost, 10, "left plate lost");
        plates.Process.StandardInput.WriteLine("start left");
        Until(() => StaticVR_Manager.GetState() == State.Running, 15, "left plate found again");

        Application.Quit();
        Until(() => Engine.HasQuit, 5, "plates closed, then quit");
        Assert.NotNull(plates.Last("left stream stopped"));
        Assert.NotNull(plates.Last("right stream stopped"));
        Assert.Null(Field(device, "_leftPlatform"));
        Assert.Null(Field(device, "_rightPlatform"));
    }

    [Fact]
    public void PanelsAndPopupsFollowTheDevices()
    {
        Start(DynamicPlatformDevice.MotionVRPlus, ForcePlateDevice.MotionVRPlates, "10 10 10 10 10 10 10 10");
        Until(() => Shown("StaticVRConnected"), 15, "plates shown connected");
        Assert.True(Shown("SubPanel_StaticVR") && !Shown("ConnectionIssueStaticVR"));
        Assert.True(Shown("MotionVRDisconnected") && Shown("MotionVRRetry") && !Shown("SubPanel_MotionVR"));

        // A needed seat that is not running keeps the start button blocked.
        MotionVR_Manager.Instance.usage = Usage.Needed;
        Engine.Step();
        Assert.True(Shown("StartBlocked") && !Shown("Start"));
        MotionVR_Manager.Instance.usage = Usage.Optionnal;

        Do("click PlatformsOpenClose", "wait 0.3");
        // After the open animation (0.3 s), the panel rests at x 0.
        Assert.Equal(0f, ((RectTransform)Engine.Find("PlatformPanel").transform).anchoredPosition.x);

        Do("click MotionVRRetry");
        Until(() => Shown("MovetoRestPosition"), 5, "seat initialising");
        // While the seat goes to its rest position, the start stays blocked.
        Assert.True(Shown("StartBlocked") && !Shown("Start") && Shown("SubPanel_MotionVR"));
        Until(() => Shown("MotionVRConnected") && Shown("MotionVRPlusConnected"), 15, "seat shown connected");
        Assert.True(Shown("Start") && !Shown("StartBlocked") && !Shown("MovetoRestPosition"));

        plates.Process.StandardInput.WriteLine("left 1000 1000 1000 1000");
        // 1000 on each of the left plate's four sensors is 4000 kg, past the 2400 kg limit.
        Until(() => Shown("TareIssue"), 10, "weight past 2400 kg");
        Assert.EndsWith(" kg", Text("TareIssueWeight"));

        Do("click Start");
        // Clicking Start leaves the device panels and the tare warning shown.
        Assert.True(Shown("MotionVRConnected") && Shown("StaticVRConnected") && Shown("TareIssue"));
        Application.Quit();
        Until(() => Shown("MovetoParkPosition"), 2, "seat parking");
    }

    [Fact]
    public void ConfigurationIsReadAtStartDefaultWhenMissingAndSavedOnTare()
    {
        // With no Start, no platforms.cfg has been written; reading the configuration gives NONE
        // for both devices and does not create the file.
        Restart();
        Assert.Equal((ForcePlateDevice.NONE, DynamicPlatformDevice.NONE), (PlatformsConfiguration.Singleton.forcePlateDevice, PlatformsConfiguration.Singleton.dynamicPlatformDevice));
        Assert.True(Shown("StaticVRDisconnected") && Shown("MotionVRDisconnected") && Shown("ConnectionIssueStaticVR") && !Shown("PlatformSubPanel"));
        Assert.False(File.Exists(PlatformsConfiguration.path));

        // Cleared so that Start's freshly written file is read, not the defaults kept from above.
        PlatformsConfiguration.Singleton = null;
        Start(DynamicPlatformDevice.NONE, ForcePlateDevice.KPAD, "10 10 10 10 10 10 10 10");
        Until(() => Math.Abs(StaticVR_Manager.GetWeight() - 80) < 0.1f, 15, "80 kg");
        Do("click Tare");
        Until(() => StaticVR_Manager.GetWeight() == 0, 5, "nothing left after the tare");
        // A plate weighs its load less the tare, and 0 below minimalWeight (2 kg).
        plates.Process.StandardInput.WriteLine("left 15 10 10 10");
        // 15 on one sensor against a tare of 10 gives 5 kg; 11 gives 1 kg, which is below the 2 kg
        // minimum and so reads 0.
        Until(() => Math.Abs(StaticVR_Manager.GetWeight() - 5) < 0.1f, 5, "5 kg over the tare");
        plates.Process.StandardInput.WriteLine("left 11 10 10 10");
        Until(() => StaticVR_Manager.GetWeight() == 0, 5, "1 kg over the tare");

        // Start wrote baselines of 0, so reading back 10 on every sensor shows that the tare saved
        // its values to the file.
        PlatformsConfiguration.LoadFromFile();
        Assert.Equal(new[] { 10f, 10f, 10f, 10f }, new[] { PlatformsConfiguration.Singleton.leftBaseline.frontLeft, PlatformsConfiguration.Singleton.leftBaseline.rearRight,
            PlatformsConfiguration.Singleton.rightBaseline.frontRight, PlatformsConfiguration.Singleton.rightBaseline.rearLeft });
        Assert.Equal(ForcePlateDevice.KPAD, PlatformsConfiguration.Singleton.forcePlateDevice);
    }

    [Fact]
    public void SeatRules_CrcCylinderLengthsClampsAndFactors()
    {
        // CRC-16 XMODEM's check value (the seat stand-in checks every frame in the seat test above).
        Assert.Equal("31C3", Call(typeof(DynamicPlatformDevice_MotionVR), null, "Get_CRC_16_CCITT_XMODEM", "31 32 33 34 35 36 37 38 39"));

        // The configuration is set in memory only; AddToExercice then creates the seat device
        // under a new Canvas.
        PlatformsConfiguration.Singleton = new PlatformsConfiguration { dynamicPlatformDevice = DynamicPlatformDevice.MotionVR };
        PlatformObjects.AddToExercice(new GameObject("Canvas").transform);
        var seatDevice = MotionVR_Manager.CurrentDynamicPlatformDevice;
        float Length(float pitch, float heave, float sign) => (float)Call(typeof(DynamicPlatformDevice_MotionVR), seatDevice, "GetCylinderSize", new LogicalModifiers(pitch, 0, heave), sign, 1f);
        // Neutral is 0.125 m. Full pitch gives 0.05 on one sign and 0.2 on the other, added heave
        // stays at 0.2, and negative pitch with negative heave stays at 0.05, so the length never
        // leaves 0.05 to 0.2 here.
        Assert.Equal(new[] { 0.125f, 0.05f, 0.2f, 0.2f, 0.05f }, new[] { Length(0, 0, 1), Length(1, 0, -1), Length(1, 0, 1), Length(1, 1, 1), Length(-1, -1, 1) }.Select(v => (float)Math.Round(v, 4)));

        var clamped = new LogicalModifiers(2, -3, 0.5f, -1);
        Assert.Equal(new[] { 1f, -1f, 0.5f, 0f }, new[] { clamped.Pitch, clamped.Roll, clamped.Heave, clamped.Surge });

        // Each sign of each axis has its factor; the global one sets them all; Top and Bottom read at most 1.
        (MotionVR_Manager.FactorFront, MotionVR_Manager.FactorRear, MotionVR_Manager.FactorLeft, MotionVR_Manager.FactorRight, MotionVR_Manager.FactorTop, MotionVR_Manager.FactorBottom) = (0.5f, 0.25f, 0.1f, 0.2f, 1.5f, 0.4f);
        var scaled = seatDevice.ApplyFactors(new LogicalModifiers(1, -1, -1, 1));
        // Pitch 1 × Front 0.5 = 0.5, roll -1 × Left 0.1 = -0.1, heave -1 × Bottom 0.4 = -0.4, and
        // surge stays 1.
        Assert.Equal(new[] { 0.5f, -0.1f, -0.4f, 1f }, new[] { scaled.Pitch, scaled.Roll, scaled.Heave, scaled.Surge });
        scaled = seatDevice.ApplyFactors(new LogicalModifiers(-1, 1, 1, 0));
        // Pitch -1 × Rear 0.25 = -0.25 and roll 1 × Right 0.2 = 0.2; heave 1 × Top gives 1,
        // because Top was set to 1.5 but reads 1.
        Assert.Equal(new[] { -0.25f, 0.2f, 1f }, new[] { scaled.Pitch, scaled.Roll, scaled.Heave });
        Assert.Equal(1f, MotionVR_Manager.FactorTop);
        MotionVR_Manager.FactorGlobal = 0.3f;
        Assert.Equal(new[] { 0.3f, 0.3f, 0.3f, 0.3f }, new[] { MotionVR_Manager.FactorFront, MotionVR_Manager.FactorRear, MotionVR_Manager.FactorLeft, MotionVR_Manager.FactorBottom });

        // Both keys held: the lower one wins; an emergency stop drops later commands.
        Assert.Equal(-1f, Call(typeof(MotionVR_Manager), null, "GetAxisRaw", true, true, -1f, 1f, 0f));
        MotionVR_Manager.SendRawModifiers(new LogicalModifiers(0.5f, 0, 0));
        MotionVR_Manager.SetEmergencyStop();
        MotionVR_Manager.SendRawModifiers(new LogicalModifiers(1, 0, 0));
        // The 0.5 sent before the stop is still the value to send; the later 1 was dropped.
        Assert.Equal(0.5f, MotionVR_Manager.GetLogicalModifierToSend().Pitch);
    }

    [Fact]
    public void PlateRules_NameMatchAndCombinedCentreOfGravity()
    {
        // Only the name matching is used here, so /dev/null and null for the rest are enough.
        var probe = new StaticVRState_Research.ResearchThread("/dev/null", null, null, null);
        StaticVRState_Research.ResearchThread.MatchCode Match(string received)
        {
            typeof(StaticVRState_Research.ResearchThread).GetField("_receivedName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(probe, received);
            return probe.NameMatch();
        }
        // Empty or partial names give 0, a full left name 1, a right name even with a leading
        // character 2, and a wrong name or one padded to 51 characters -1.
        Assert.Equal(new[] { 0, 0, 1, 2, -1, -1 }, new[] { "", "KFORCEPla", "KFORCEPlateL", "xKFORCEPlateR", "KFX", "KFORCEPlateL".PadLeft(51, 'x') }.Select(n => (int)Match(n)));

        // Plates 0.4 x 0.6 m, the right one 0.5 m right of the left one (no overlap: 0.9 m wide).
        var setting = new ForcePlateDevice_Base.PlatformSetting { platformSize = new Vector2(0.4f, 0.6f), platformSpace = new Vector2(0.5f, 0) };
        Vector2 CoG(Vector2 left, float leftWeight, Vector2 right, float rightWeight) => (Vector2)Call(typeof(ForcePlateDevice_Base.PlatformSetting), setting, "ComputeCoG", left, leftWeight, right, rightWeight);
        // A plate with no weight adds nothing, so the left plate's (-1, -1) is the result; with no
        // weight at all, the result is (0, 0) with no division by zero.
        Assert.True(Near(CoG(new Vector2(-1, -1), 50, new Vector2(1, 1), 0), -1, -1));
        Assert.True(Near(CoG(Vector2.zero, 30, Vector2.zero, 30), 0, 0));
        Assert.True(Near(CoG(Vector2.zero, 0, Vector2.zero, 0), 0, 0));
        // (-1 × 10 + 1 × 30) / 40 = 0.5.
        Assert.True(Near(CoG(new Vector2(-1, 0), 10, new Vector2(1, 0), 30), 0.5f, 0));
        // The right plate 0.2 m in front of the left one: each keeps its own band of y.
        setting.platformSpace = new Vector2(0.5f, -0.2f);
        // Once the plates are offset in y, the left plate's y of -1 maps to -0.5, because each
        // plate keeps its own band of y.
        Assert.True(Near(CoG(new Vector2(-1, -1), 10, new Vector2(0, 1), 0), -1, -0.5f));
        // ClampCoG keeps each axis within -1 to 1: (1.4, -2) gives (1, -1).
        Assert.True(Near(StaticVR_Manager.ClampCoG(new Vector2(1.4f, -2)), 1, -1));
    }
}
