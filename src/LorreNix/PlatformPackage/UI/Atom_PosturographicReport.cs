/*
 * Turns the current posturographic analysis into a PDF. An export call asks for a save path, then
 * starts a coroutine that fills the report canvas from Analysis_Manager and turns on the report
 * cameras. The coroutine waits a few frames, reads each camera's render texture into a texture and
 * writes each texture as one PDF page. An in-progress flag spans the dialog and the coroutine so
 * callers can poll it, and the quit variant closes the application after a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using sharpPDF;
using SFB;
using System.Linq;
using System;

namespace LorreNix.PlatformPackage.UI
{
    public class Atom_PosturographicReport : MonoBehaviour
    {
        /// <summary>
        /// Each camera renders one report page into its targetTexture. They stay disabled except
        /// during an export so they cost nothing otherwise.
        /// </summary>
        public Camera[] reportCameras;
        public Text RecordData;
        public UILineRenderer FrequencyGraph;
        public Text[] VerticalAxisLabels;
        public Text DataText;
        public UILineRenderer StatokinesigramGraph;
        public UILineRenderer StatokinesigramElipseGraph;

        /// <summary>
        /// Read through ExportationInProgress. It is set by both export entry points and cleared
        /// when the dialog is cancelled or the coroutine has written the file.
        /// </summary>
        private bool _isExportationInProgress = false;

        void Start()
        {
            // Disable all report cameras
            foreach (var cam in reportCameras)
                cam.enabled = false;
        }

        internal void ExportReport()
        {
            // The flag is set before the dialog and cleared again when it is cancelled, as no
            // export then starts to clear it.
            _isExportationInProgress = true;
            // The suggested file name carries a timestamp, so repeated exports do not propose the
            // same name.
            var path = StandaloneFileBrowser.SaveFilePanel("Save report as...", "", "Report_" + DateTime.Now.ToString("yyyy_MM_dd - HH_mm_ss") + ".pdf", new[] { new ExtensionFilter("PDF", "pdf") });
			// If a path was returned
			if (!string.IsNullOrEmpty(path))
            {
                StartCoroutine(ExportingThread(path));
            }
            else
                _isExportationInProgress = false;
        }

        internal bool ExportationInProgress()
        {
            return _isExportationInProgress;
        }

        /// <summary>
        /// Same flow as ExportReport, but on success the coroutine quits the application. A
        /// cancelled dialog leaves the application running.
        /// </summary>
        internal void ExportReportAndQuit()
        {
            _isExportationInProgress = true;
            var path = StandaloneFileBrowser.SaveFilePanel("Save report as...", "", "Report_" + DateTime.Now.ToString("yyyy_MM_dd - HH_mm_ss") + ".pdf", new[] { new ExtensionFilter("PDF", "pdf") });
            // If a path was returned
            if (!string.IsNullOrEmpty(path))
            {
                StartCoroutine(ExportingThread(path, true));
            }
            else
                _isExportationInProgress = false;
        }

        /// <summary>
        /// Runs as a coroutine because the cameras need real frames to render the filled canvas
        /// before their textures can be read.
        /// </summary>
        private IEnumerator ExportingThread(string pdfPath, bool quit = false)
        {
            if (!quit)
                Debug.Log("[Analysis] Start Exporting thread !");
            else
                Debug.Log("[Analysis] Start Exporting thread (with quit option enabled) !");

            // Fill Canvas content
            FillCanvas();
            // Enable all report cameras
            foreach (var cam in reportCameras)
                cam.enabled = true;
            // Wait some frames to let them render
            yield return new WaitForEndOfFrame();
            // Three end-of-frame waits give the canvas layout and line renderers time to update
            // before the cameras' output is captured.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            // Generate report pages
            Texture2D[] reportPages = reportCameras.Select(x => RenderTextureToTexture2D(x.targetTexture)).ToArray();
            // Create Pdf document
            pdfDocument doc = new pdfDocument("Report", "Solvira");
            // Generate pdf pages
            pdfPage[] pdfPages = reportPages.Select(x =>
            {
                // Each page is 2100 by 2970 units, in A4 proportions, and the page image is drawn
                // from the page origin.
                pdfPage page = doc.addPage(2100, 2970);
                Debug.Log("[Analysis] Page added !");
                page.addImage(x.EncodeToJPG(), 0, 0, page.height, page.width);
                return page;
            }).ToArray();
            // Save Pdf to file
            doc.createPDF(pdfPath);
            // The captured textures are created at runtime, so they must be destroyed here or they
            // stay in memory after every export.
            foreach (var reportPage in reportPages)
                Destroy(reportPage);
            Debug.Log("[Analysis] Exported as " + pdfPath);
            // Disable all report cameras
            foreach (var cam in reportCameras)
                cam.enabled = false;

            // Cleared before the quit delay, so callers polling ExportationInProgress see the
            // export finished while the app waits.
            _isExportationInProgress = false;
            if (quit)
            {
                Debug.Log("[Analysis] Wait before leaving !");
                // Uses real time so the delay still elapses if Time.timeScale is zero.
                yield return new WaitForSecondsRealtime(3.0f);
                Debug.Log("[Analysis] Quit !");
                Application.Quit();
            }
        }

        /// <summary>
        /// Rebuilds every report field from a fresh AnalysisData snapshot. DataText's line layout
        /// must stay in step with the fixed captions printed beside it.
        /// </summary>
        private void FillCanvas()
        {
            Analysis_Manager.AnalysisData analysisData = Analysis_Manager.GetAnalysisData();
            RecordData.text = Application.productName + " - " + DateTime.Now.ToString("dd/MM/yyyy");
            float frequencyGraphMaxValue = analysisData.GetFrequencyGraphMaxValue();
            FrequencyGraph.Points = analysisData.GetFrequencyGraphData(256);
            for (int i = 0; i < VerticalAxisLabels.Length; i++)
                VerticalAxisLabels[i].text = (i * frequencyGraphMaxValue/8.0f).ToString(frequencyGraphMaxValue >= 8.0f ? "F0" : "F2");
            DataText.text =
                analysisData.GetDuration() + "\n\n\n" +
                analysisData.GetSurface() + "\n" +
                analysisData.GetAmplitude().x.ToString("F2") + "\n" +
                analysisData.GetAmplitude().y.ToString("F2") + "\n\n\n" +
                analysisData.GetCoG().x.ToString("F2") + "\n" +
                analysisData.GetCoG().y.ToString("F2") + "\n" +
                analysisData.GetSpeed() + "\n" +
                analysisData.GetAngularSpeed() + "\n" +
                analysisData.GetFrequency() + "\n";

            StatokinesigramGraph.Points = analysisData.GetStatokinesigramGraphData();
            StatokinesigramElipseGraph.Points = analysisData.GetStatokinesigramEllipseGraphData();
        }

        private Texture2D RenderTextureToTexture2D(RenderTexture rTex)
        {
            // ReadPixels copies from whichever RenderTexture is active, which is why rTex is made
            // active first. Apply then uploads the pixels so EncodeToJPG sees them.
            Texture2D tex = new Texture2D(rTex.width, rTex.height, TextureFormat.RGB24, false);
            RenderTexture.active = rTex;
            tex.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
            tex.Apply();
            return tex;
        }
    }
}
