// The posturographic recording and its report in the Exercice scene: Analysis_Manager, the
// analysis block (Start and Stop buttons, recording feedback) on the exercise canvas, and the report
// with its two A4 pages, each seen by a report camera drawing into its render texture.
using LorreNix.PlatformPackage;
using LorreNix.PlatformPackage.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static class ReportObjects
{
    public static void AddToExercice(Transform canvas)
    {
        new GameObject("Analysis_Manager").AddComponent<Analysis_Manager>();

        var analysis = Make.Add<Atom_Analysis>(canvas, "Analysis");
        analysis.StartButton = Make.Add<Button>(analysis.transform, "StartRecording");
        Make.Add<Text>(analysis.StartButton.transform, "StartRecordingText").text = "Start";
        analysis.StopButton = Make.Add<Button>(analysis.transform, "StopRecording");
        Make.Add<Text>(analysis.StopButton.transform, "StopRecordingText").text = "Stop";
        analysis.RecordingFeedback = Make.Add<Image>(analysis.transform, "RecordingFeedback").gameObject;

        // The report stands apart from the exercise canvas: only its cameras see it.
        var report = new GameObject("PosturographicReport").AddComponent<Atom_PosturographicReport>();
        report.reportCameras = new Camera[2];
        for (int i = 0; i < 2; i++)
        {
            report.reportCameras[i] = Make.Add<Camera>(report.transform, "ReportCamera" + (i + 1));
            report.reportCameras[i].targetTexture = new RenderTexture(1050, 1485, 24);
        }
        Transform page1 = report.reportCameras[0].transform, page2 = report.reportCameras[1].transform;
        report.RecordData = Make.Add<Text>(page1, "RecordData");
        report.FrequencyGraph = Make.Add<UILineRenderer>(page1, "FrequencyGraph");
        report.VerticalAxisLabels = new Text[9];
        for (int i = 0; i < 9; i++)
            report.VerticalAxisLabels[i] = Make.Add<Text>(report.FrequencyGraph.transform, "AxisLabel" + i);
        report.DataText = Make.Add<Text>(page1, "DataText");
        report.StatokinesigramGraph = Make.Add<UILineRenderer>(page2, "StatokinesigramGraph");
        report.StatokinesigramElipseGraph = Make.Add<UILineRenderer>(page2, "StatokinesigramEllipseGraph");
    }
}
