// The posturographic recording and its report (job 16) in the Exercice scene: Analysis_Manager, the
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

        var analysis = Add<Atom_Analysis>(canvas, "Analysis");
        analysis.StartButton = Add<Button>(analysis.transform, "StartRecording");
        Add<Text>(analysis.StartButton.transform, "StartRecordingText").text = "Start";
        analysis.StopButton = Add<Button>(analysis.transform, "StopRecording");
        Add<Text>(analysis.StopButton.transform, "StopRecordingText").text = "Stop";
        analysis.RecordingFeedback = Add<Image>(analysis.transform, "RecordingFeedback").gameObject;

        // The report stands apart from the exercise canvas: only its cameras see it.
        var report = new GameObject("PosturographicReport").AddComponent<Atom_PosturographicReport>();
        report.reportCameras = new Camera[2];
        for (int i = 0; i < 2; i++)
        {
            report.reportCameras[i] = Add<Camera>(report.transform, "ReportCamera" + (i + 1));
            report.reportCameras[i].targetTexture = new RenderTexture(1050, 1485, 24);
        }
        Transform page1 = report.reportCameras[0].transform, page2 = report.reportCameras[1].transform;
        report.RecordData = Add<Text>(page1, "RecordData");
        report.FrequencyGraph = Add<UILineRenderer>(page1, "FrequencyGraph");
        report.VerticalAxisLabels = new Text[9];
        for (int i = 0; i < 9; i++)
            report.VerticalAxisLabels[i] = Add<Text>(report.FrequencyGraph.transform, "AxisLabel" + i);
        report.DataText = Add<Text>(page1, "DataText");
        report.StatokinesigramGraph = Add<UILineRenderer>(page2, "StatokinesigramGraph");
        report.StatokinesigramElipseGraph = Add<UILineRenderer>(page2, "StatokinesigramEllipseGraph");
    }

    static T Add<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}
