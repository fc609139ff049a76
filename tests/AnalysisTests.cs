using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LorreNix.PlatformPackage;
using PdfSharp.Pdf.IO;
using SFB;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;
using Xunit;

// The posturographic recording from the start over the plates stand-in, in real time; then its rules, with the positions
// handed to the recording.
public class AnalysisTests : DeviceSession
{
    // The Exercice scene's recording, its start moved back (the clock is the wall clock).
    static Analysis_Manager.AnalysisData Recording(double secondsAgo)
    {
        if (SceneManager.GetActiveScene().name == "Menu") Do("click Start");
        Do("click StartRecording");
        var data = Analysis_Manager.Instance.analysisData;
        Backdate(data, secondsAgo);
        return data;
    }

    static void Backdate(Analysis_Manager.AnalysisData data, double seconds) =>
        typeof(Analysis_Manager.AnalysisData).GetField("startDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(data, DateTime.Now.AddSeconds(-seconds));

    // DataText's lines: duration, surface, amplitudes x and y, CoG x and y, speed, angular speed, frequency.
    static string[] Results()
    {
        Engine.Run(5);
        string[] lines = Text("DataText").Split('\n');
        return new[] { lines[0], lines[3], lines[4], lines[5], lines[8], lines[9], lines[10], lines[11], lines[12] };
    }

    static float Number(string s) => float.Parse(s, CultureInfo.CurrentCulture);
    static string[] Reports() => Directory.GetFiles(".", "Report_*.pdf");

    [Fact]
    public void RecordsTheCentreOfGravityOverThePlatesAndExportsTheReport()
    {
        // Both plates heavier at the front: (0, 0.5) of the 0.9 x 0.6 m pair, (0, 0.15) m.
        Start(DynamicPlatformDevice.NONE, ForcePlateDevice.KPAD, "15 15 5 5 15 15 5 5");
        // A frame every 20 ms in real time, counted, so that the recording holds about 200 samples
        // however fast the machine is: its spectrum's bins, and which of them leads, depend on that count.
        void For(double seconds)
        {
            var clock = Stopwatch.StartNew();
            for (int frame = 1; frame <= seconds * 50; frame++)
            {
                Engine.Step();
                long ahead = frame * 20L - clock.ElapsedMilliseconds;
                if (ahead > 0) Thread.Sleep((int)ahead);
            }
        }
        Until(() => StaticVR_Manager.GetState() == State.Running && StaticVR_Manager.GetWeight() > 79.9f, 15, "plates streaming");
        Do("click Start");
        For(1);
        Do("click StartRecording");
        Assert.True(Shown("StopRecording") && !Shown("StartRecording"));
        For(2);
        // Left 40 kg centred, right 60 kg on its right, three quarters at the front: (0.378, 0.3), (0.170, 0.09) m.
        plates.Process.StandardInput.WriteLine("left 10 10 10 10");
        plates.Process.StandardInput.WriteLine("right 0 45 0 15");
        For(2);
        Do("click StopRecording");
        string[] r = Results();

        Assert.True(Shown("StartRecording") && !Shown("StopRecording") && !Shown("RecordingFeedback"));
        Assert.Equal(2, PdfReader.Open(Assert.Single(Reports()), PdfDocumentOpenMode.Import).PageCount);
        Assert.StartsWith("00:00:0", r[0]);
        // Amplitudes between the two loads (the smoothing may overshoot a little); the mean lies between them.
        Assert.InRange(Number(r[2]), 0.17f, 0.19f);
        Assert.InRange(Number(r[3]), 0.06f, 0.07f);
        Assert.InRange(Number(r[4]), 0.04f, 0.13f);
        Assert.InRange(Number(r[5]), 0.09f, 0.15f);
        // 0.18 m between the two (and a little overshoot) in 4 s.
        Assert.InRange(Number(r[6]), 0.04f, 0.07f);
        // A step near the middle of about 200 samples (256 bins of 0.29 Hz): the last bin below 1 Hz leads.
        Assert.InRange(Number(r[8]), 0.85f, 1f);
        Assert.StartsWith("Optokinetic - ", Text("RecordData"));
        Assert.Equal(256, Get<UILineRenderer>("FrequencyGraph").Points.Length);
        Assert.Equal(100, Get<UILineRenderer>("StatokinesigramEllipseGraph").Points.Length);
        var path2D = Get<UILineRenderer>("StatokinesigramGraph").Points;
        Assert.True(Vector2.Distance(new Vector2(0.5f, 0.75f), path2D[0]) < 0.01f && Vector2.Distance(new Vector2(0.689f, 0.65f), path2D.Last()) < 0.01f);
    }

    [Fact]
    public void MainFrequencyOfAThreeHertzSwayAndItsGraph()
    {
        var data = Recording(0);
        // 10 s at the 75 samples a second the analysis assumes: 750 samples, 1024 bins of 75/1024 Hz.
        for (int i = 0; i < 750; i++)
            data.AddPosition(new Vector2(0.1f + 0.02f * Mathf.Sin(2 * Mathf.PI * 3f * i / 75f), 0.05f), 1.7f);
        Do("click StopRecording");

        Assert.Equal("3.00", Results()[8]);
        var graph = Get<UILineRenderer>("FrequencyGraph").Points;
        // 3 Hz is 2/7 of the way from 1 to 8 Hz; the peak is the graph's highest point, under its scale.
        var peak = graph.OrderBy(p => p.y).Last();
        Assert.InRange(peak.x, 2f / 7f - 0.01f, 2f / 7f + 0.01f);
        Assert.InRange(peak.y, 0.001f, 1f);
    }

    [Fact]
    public void ConfidenceEllipseOfAKnownCloud()
    {
        // Along y = x - 5 (s = -2, -1, 1, 2) with offsets -1, 0, 1 across; centre (3, -2).
        var cloud = new System.Collections.Generic.List<Vector2>();
        foreach (int s in new[] { -2, -1, 1, 2 })
            foreach (int d in new[] { -1, 0, 1 })
                cloud.Add(new Vector2(3 + s, -2 + s + d));
        var ellipse = Analysis_Manager.GetConfidenceEllipse(cloud);

        Assert.Equal(new Vector2(3, -2), ellipse.Center);
        Assert.Equal(Mathf.PI / 4f, ellipse.Rotation, 5);
        // Half axes sqrt(4.6 * variance) of the signed distances: to the main line (d/sqrt 2: variance 1/3)
        // and to its perpendicular through the centre ((2s + d)/sqrt 2: variance 16/3).
        Assert.Equal(Mathf.Sqrt(4.6f * 16f / 3f), ellipse.A, 4);
        Assert.Equal(Mathf.Sqrt(4.6f / 3f), ellipse.B, 4);
        Assert.Equal(Mathf.PI * ellipse.A * ellipse.B, ellipse.GetEllipseArea(), 5);
    }

    [Fact]
    public void PathLengthAmplitudesAndSpeeds()
    {
        var data = Recording(100);
        // Leading zeros are dropped, a later zero is kept: 500 + 300 along the path.
        foreach (var p in new[] { Vector2.zero, new Vector2(300, 400), Vector2.zero, new Vector2(300, 0) })
            data.AddPosition(p, 1.6f);
        Do("click StopRecording");
        string[] r = Results();

        Assert.Equal("00:01:40", r[0]);
        Assert.Equal(new[] { "300.00", "400.00", "200.00", "133.33" }, new[] { r[2], r[3], r[4], r[5] });
        Assert.InRange(Number(r[6]), 7.99f, 8f);
        // asin(8 / 1000 / (1.6 * 0.5527)) in degrees.
        Assert.InRange(Number(r[7]), 0.51f, 0.52f);

        // No headset height: no angular speed.
        data = Recording(100);
        data.AddPosition(new Vector2(300, 400), 0f);
        data.AddPosition(Vector2.zero, 0f);
        Do("click StopRecording");
        Assert.Equal("undefined", Results()[7]);

        // Off the origin, the amplitudes are the sway's own range.
        data = Recording(100);
        data.AddPosition(new Vector2(300, 400), 1.6f);
        data.AddPosition(new Vector2(100, 350), 1.6f);
        Do("click StopRecording");
        r = Results();
        Assert.Equal(new[] { "200.00", "50.00" }, new[] { r[2], r[3] });
    }

    [Fact]
    public void RecordingStopsAtSixtySecondsAndQuittingWhileRecordingExportsFirst()
    {
        var data = Recording(59);
        data.AddPosition(new Vector2(1, 2), 1.7f);
        Assert.True(Analysis_Manager.Instance.recording);
        Backdate(data, 60);
        data.AddPosition(new Vector2(2, 2), 1.7f);
        Assert.False(Analysis_Manager.Instance.recording);
        Engine.Run(5);
        File.Delete(Assert.Single(Reports()));

        data = Recording(5);
        data.AddPosition(new Vector2(1, 2), 1.7f);
        data.AddPosition(new Vector2(2, 2), 1.7f);
        Application.Quit();
        Assert.False(Engine.HasQuit || Analysis_Manager.Instance.recording);
        Engine.Run(5);
        Assert.Single(Reports());
        Assert.False(Engine.HasQuit);
        // Three seconds after the export, it quits.
        Engine.RunSeconds(3.1f);
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void AnEmptyRecordingIsExportedAndACancelledSaveLetsTheApplicationQuit()
    {
        Recording(0);
        Do("click StopRecording");
        Engine.Run(5);
        Assert.Single(Reports());

        // The save dialog cancelled at the stop, then at the quit: nothing is written, and the next quit goes through.
        StandaloneFileBrowser.Cancelled = true;
        try
        {
            Recording(5).AddPosition(new Vector2(1, 2), 1.7f);
            Do("click StopRecording");
            Recording(5).AddPosition(new Vector2(1, 2), 1.7f);
            Application.Quit();
            Assert.False(Engine.HasQuit);
            Application.Quit();
            Assert.True(Engine.HasQuit);
        }
        finally { StandaloneFileBrowser.Cancelled = false; }
        Assert.Single(Reports());
    }
}
