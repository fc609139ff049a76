/*
 * Records the centre-of-gravity track of a VR posturography session and turns it into report
 * figures. While recording is set, Update feeds the real centre of gravity and the main camera's
 * local height into the current AnalysisData each frame. AnalysisData keeps a running centre,
 * bounds, path length and peak height, and ends the session itself after 60 seconds. StopRecording
 * hands off to the report component's export, and quitting is held back while a recording or an
 * export runs. GetAnalysisData compiles the samples into an FFT spectrum with its 1 to 8 Hz peak
 * and a 90% confidence ellipse, which the spectrum, ellipse, surface and frequency getters then
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;
using AForge.Math;
using UnityEngine.UI;
using UnityEngine.Events;
using LorreNix.PlatformPackage.UI;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// Holds the active AnalysisData and the recording flag; the static API below acts on
    /// Instance's copies of both.
    /// </summary>
    public class Analysis_Manager : Singleton<Analysis_Manager>
    {

        /// <summary>
        /// One session's samples and running statistics; each recording gets a fresh instance,
        /// which also restarts the clock behind the duration, the speeds and the 60-second cap.
        /// </summary>
        [Serializable]
        public class AnalysisData
        {

            /// <summary>
            /// Output of Compile, replaced on every call.
            /// </summary>
            public class AnalysisResult
            {

                public class FourierData
                {
                    public float frequency;
                    public float magnitude;

                    public FourierData(float frequency, float magnitude)
                    {
                        this.frequency = frequency;
                        this.magnitude = magnitude;
                    }

                    public override string ToString()
                    {
                        return frequency + " => " + magnitude;
                    }
                }

                /// <summary>
                /// One entry per FFT bin in bin order, so frequencies rise from 0 in steps of 75/N.
                /// </summary>
                public List<FourierData> fourierData = new List<FourierData>();

                /// <summary>
                /// Frequency of the largest bin in the searched band.
                /// </summary>
                public float mainFrequency;
                /// <summary>
                /// Peak magnitude after rounding up; the spectrum graph divides by it.
                /// </summary>
                public float maximalMagnitude;
                /// <summary>
                /// Band limits in Hz for the peak search and the graph; Compile sets them again to
                /// the same values.
                /// </summary>
                public float minFrequency = 1f;
                public float maxFrequency = 8f;
            }

            private DateTime startDate;
            /// <summary>
            /// Kept samples in arrival order; zero samples before the first non-zero one are never
            /// added.
            /// </summary>
            private List<Vector2> positions = new List<Vector2>();
            /// <summary>
            /// Running mean of the kept samples.
            /// </summary>
            private Vector2 centerOfGravity;
            /// <summary>
            /// Bounding box of the kept samples, seeded by the first one.
            /// </summary>
            private Vector2 min;
            private Vector2 max;
            private float speed;
            private DateTime lastPositionReceivedDate;
            private AnalysisResult analysisResult;
            /// <summary>
            /// Highest camera local height seen; it stays 0 unless some sample had a positive
            /// height, and then the angular speed is "undefined".
            /// </summary>
            private float headsetHeight;
            /// <summary>
            /// Path length: the sum of distances between consecutive kept samples.
            /// </summary>
            private float length;

            /// <summary>
            /// Set by Compile and null until then.
            /// </summary>
            private Ellipse confidenceEllipse;

            public AnalysisData()
            {
                startDate = DateTime.Now;
                positions = new List<Vector2>();
                centerOfGravity = Vector2.zero;
                speed = 0f;
                length = 0f;
                headsetHeight = 0f;
                lastPositionReceivedDate = DateTime.Now;
            }

            public void AddPosition(Vector2 position, float currentHeadsetHeight)
            {
                // Leading zero samples are dropped so they don't enter the centre, bounds or path;
                // zeros after the first kept sample are kept.
                if (position == Vector2.zero && positions.Count == 0)
                    return;

                // Running mean without storing a sum: with centre (1, 0) from one sample, a new
                // sample (3, 0) gives (1*1 + 3) / 2 = 2 on x.
                centerOfGravity = (centerOfGravity * positions.Count + position) / (positions.Count + 1);
                // min and max start at the first kept sample, so the amplitude is the sway's own range.
                if (positions.Count == 0) min = max = position;
                min.x = Mathf.Min(min.x, position.x);
                min.y = Mathf.Min(min.y, position.y);
                max.x = Mathf.Max(max.x, position.x);
                max.y = Mathf.Max(max.y, position.y);
                // The first kept sample starts the path; every later one adds its step from the
                // previous sample.
                if (positions.Count == 0)
                    length = 0f;
                else
                    length += Vector2.Distance(position, positions[positions.Count - 1]);
                headsetHeight = Mathf.Max(headsetHeight, currentHeadsetHeight);
                Debug.Log("currentHeadsetHeight = " + currentHeadsetHeight + " -> " + headsetHeight);
                positions.Add(position);
                lastPositionReceivedDate = DateTime.Now;
                // This calls the manager's static StopRecording, which clears recording so Update
                // stops calling here, then exports the report.
                if ((DateTime.Now - startDate).TotalSeconds >= 60)
                {
                    StopRecording();
                }
            }

            /// <summary>
            /// Builds the spectrum, peak and confidence ellipse from all kept samples; each call
            /// redoes the work and replaces analysisResult and confidenceEllipse.
            /// </summary>
            public void Compile()
            {
                analysisResult = new AnalysisResult();
                analysisResult.minFrequency = 1;
                analysisResult.maxFrequency = 8;
                // The bin frequencies treat samples as 1/75 s apart; samples are added once per
                // Update while recording.
                float samplingFrequency = 75f;
                // The FFT needs a power-of-two length. 100 samples give log2 100 = 6.64, which
                // rounds up to 7, so 128 slots; slots past Count are filled with zero. At least 2
                // slots, so that a recording of 0 or 1 sample still has a bin on each side of 1..8 Hz.
                Complex[] complexData = new Complex[Mathf.Max(2, (int)Mathf.Pow(2, Mathf.CeilToInt(Mathf.Log(positions.Count, 2))))];
                for (int i = 0; i < complexData.Length; i++)
                {
                    // The imaginary part holds the distance of the position from the origin.
                    complexData[i] = new Complex(0, i < positions.Count ? positions[i].magnitude : 0);
                }

                // The forward transform runs in place, so complexData holds the spectrum
                // afterwards.
                FourierTransform.FFT(complexData, FourierTransform.Direction.Forward);

                analysisResult.fourierData = new List<AnalysisResult.FourierData>();
                for (int i = 0; i < complexData.Length; i++)
                {
                    // Bin i is at i*75/N Hz: with N = 128, bin 2 is at 1.17 Hz. Because the input
                    // is purely imaginary, bins above N/2 mirror lower ones in magnitude.
                    analysisResult.fourierData.Add(new AnalysisResult.FourierData(i * (samplingFrequency / complexData.Length),
                                                                                          (float)complexData[i].Magnitude));
                }

                analysisResult.maximalMagnitude = 0f;
                // The search runs from the last bin below 1 Hz to the first bin above 8 Hz, so one
                // bin beyond each limit is included. With N = 128 (spacing 0.586 Hz) that is bins
                // 1 (0.59 Hz) to 14 (8.20 Hz).
                int minIntervalIndex = analysisResult.fourierData.FindLastIndex(x => x.frequency < analysisResult.minFrequency);
                int maxIntervalIndex = analysisResult.fourierData.FindIndex(x => x.frequency > analysisResult.maxFrequency);

                for (int i = minIntervalIndex; i <= maxIntervalIndex; i++)
                {
                    // With <=, a tie goes to the higher-frequency bin.
                    if (analysisResult.maximalMagnitude <= analysisResult.fourierData[i].magnitude)
                    {
                        analysisResult.maximalMagnitude = analysisResult.fourierData[i].magnitude;
                        analysisResult.mainFrequency = analysisResult.fourierData[i].frequency;
                    }
                }


                // Rounding gives the graph a round top: a peak of 12.3 becomes 14 (the next
                // multiple of 7), and a peak of 3.2 becomes 4.
                if (analysisResult.maximalMagnitude > 5)
                {
                    analysisResult.maximalMagnitude = Mathf.Ceil(analysisResult.maximalMagnitude / 7f) * 7f;
                }
                else
                {
                    analysisResult.maximalMagnitude = Mathf.Ceil(analysisResult.maximalMagnitude);
                }

                // The ellipse is computed from a copy of the sample list.
                confidenceEllipse = GetConfidenceEllipse(positions.ToList());
            }

            /// <summary>
            /// Resamples the spectrum at evenly spaced frequencies from minFrequency to
            /// maxFrequency, interpolating linearly between the two bins around each one. x is the
            /// position 0..1 across the band and y is the magnitude over maximalMagnitude; because
            /// the bracketing bins lie inside the peak search range, y stays at or below 1. Needs
            /// Compile first and a sample count of 2 or more.
            /// </summary>
            internal Vector2[] GetFrequencyGraphData(int sample = 256)
            {
                Vector2[] result = new Vector2[sample];

                for (int i = 0; i < result.Length; i++)
                {
                    float t = i / ((float)result.Length - 1f);
                    float frequency = Mathf.Lerp(analysisResult.minFrequency, analysisResult.maxFrequency, t);
                    // At 1 Hz with N = 128, the bins are 1 (0.586 Hz) and 2 (1.172 Hz), and
                    // subRatio is (1 - 0.586) / 0.586 ≈ 0.71.
                    int beforeFrequencyIndex = analysisResult.fourierData.FindLastIndex(x => x.frequency < frequency);
                    int afterFrequencyIndex = beforeFrequencyIndex + 1;
                    float subRatio = Mathf.InverseLerp(analysisResult.fourierData[beforeFrequencyIndex].frequency,
                                                       analysisResult.fourierData[afterFrequencyIndex].frequency,
                                                       frequency);
                    float magnitude = Mathf.Lerp(analysisResult.fourierData[beforeFrequencyIndex].magnitude,
                                                 analysisResult.fourierData[afterFrequencyIndex].magnitude,
                                                 subRatio);
                    result[i] = new Vector2(t, magnitude / analysisResult.maximalMagnitude);
                }
                return result;
            }

            internal Vector2[] GetStatokinesigramGraphData()
            {
                // Each sample goes through StaticVR_Manager.RelativeCoG and is then halved and
                // shifted by 0.5, so -1 lands at 0 and 1 at 1 on the graph.
                return positions.Select(x => StaticVR_Manager.RelativeCoG(x) / 2f + new Vector2(.5f, .5f)).ToArray();
            }

            internal Vector2[] GetStatokinesigramEllipseGraphData()
            {
                List<Vector2> ret = new List<Vector2>();

                for (int i = 0; i < 100; i++)
                {
                    // Dividing by 99 makes the last angle exactly 2π, so the 100th point repeats
                    // the first and closes the outline.
                    float t = 2 * Mathf.PI * i / (100 - 1);
                    Vector2 value = confidenceEllipse.GetCoordinatesFromAngle(t);
                    // Same mapping as the samples, so the ellipse overlays the track.
                    value = StaticVR_Manager.RelativeCoG(value);
                    ret.Add(value / 2f + new Vector2(.5f, .5f));
                }
                return ret.ToArray();
            }

            internal float GetFrequencyGraphMaxValue()
            {
                return analysisResult.maximalMagnitude;
            }

            internal string GetDuration()
            {
                // Elapsed time runs to the moment of the call, not to the last sample.
                return (DateTime.Now - startDate).ToString("hh\\:mm\\:ss");
            }

            internal string GetSurface()
            {
                return confidenceEllipse.GetEllipseArea().ToString("F2");
            }

            internal Vector2 GetAmplitude()
            {
                // Width and height of the bounding box; (0, 0) before any sample.
                return new Vector2(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
            }

            internal Vector2 GetCoG()
            {
                return centerOfGravity;
            }

            internal string GetSpeed()
            {
                // Mean path speed over the time since startDate, measured at the call, so a later
                // call gives a lower value for the same track.
                float speed = length / (float)(DateTime.Now - startDate).TotalSeconds;
                return speed.ToString("F2");
            }

            internal string GetAngularSpeed()
            {
                float speed = length / (float)(DateTime.Now - startDate).TotalSeconds;

                if (headsetHeight == 0f)
                    return "undefined";

                // The speed is divided by 1000 and by a fixed fraction of the peak headset height,
                // and asin turns the ratio into degrees. A ratio above 1 gives NaN, and then a
                // fixed denominator is tried instead; if that ratio also exceeds 1, the result is
                // "undefined".
                float angularSpeed = Mathf.Asin(Mathf.Abs(speed / 1000f) / (headsetHeight * 0.5527F)) * Mathf.Rad2Deg;
                if (float.IsNaN(angularSpeed))
                    angularSpeed = Mathf.Asin(Mathf.Abs(speed / 1000f) / 0.99485993f) * Mathf.Rad2Deg;
                if (float.IsNaN(angularSpeed))
                    return "undefined";
                return angularSpeed.ToString("F2");
            }

            internal string GetFrequency()
            {
                return analysisResult.mainFrequency.ToString("F2");
            }

            internal List<Vector2> GetPositions()
            {
                // Returns the live list, not a copy, so a caller's changes reach the data that
                // Compile and the getters read.
                return positions;
            }
        }


        [Serializable]
        public class Ellipse
        {
            public float A; // length / 2
            public float B; // width / 2
            public Vector2 Center;
            public float Rotation;

            public Ellipse(Vector2 center, float length, float width, float rotation)
            {
                A = length / 2f;
                B = width / 2f;
                Center = center;
                Rotation = rotation;
            }

            /// <summary>
            /// Parametric point (A cos angle, B sin angle), rotated by Rotation and moved to
            /// Center; angle 0 gives Center + A(cos Rotation, sin Rotation), the end of the A axis.
            /// </summary>
            public Vector2 GetCoordinatesFromAngle(float angle)
            {
                float x = (A * Mathf.Cos(angle) * Mathf.Cos(Rotation) -
                           B * Mathf.Sin(angle) * Mathf.Sin(Rotation) + Center.x);
                float y = (A * Mathf.Cos(angle) * Mathf.Sin(Rotation) +
                           B * Mathf.Sin(angle) * Mathf.Cos(Rotation) + Center.y);
                return new Vector2(x, y);
            }

            public float GetEllipseArea()
            {
                return Mathf.PI * A * B;
            }
            public void GizmosDrawEllipse(int points = 360)
            {
                // Steps are in degrees and converted to radians for each point; with 360 points,
                // each segment spans 1°.
                float increment = 360f / points;
                for (float theta = 0; theta < 360; theta += increment)
                {
                    Gizmos.DrawLine(GetCoordinatesFromAngle(theta * Mathf.Deg2Rad), GetCoordinatesFromAngle((theta + increment) * Mathf.Deg2Rad));
                }
            }


            /// <summary>
            /// 4.6 is close to the 2-degree-of-freedom chi-square value for 90%. The full axis is
            /// 2*sqrt(4.6*variance) of the signed distances to the main line.
            /// </summary>
            public static float GetEllipseWidth_ConfidenceRegion90(List<Vector2> data, float mainLine_slope, float mainLine_origin)
            {
                return 2f * Mathf.Sqrt(4.6f * Analysis_Manager.Variance(data.Select(x => DistanceToLine(x, mainLine_slope, mainLine_origin)).ToList()));
            }

            /// <summary>
            /// The perpendicular to the main line through pivot measures the spread along the main
            /// line, so this gives the full main axis with the same 4.6 factor as the width.
            /// </summary>
            public static float GetEllipseLength_ConfidenceRegion90(List<Vector2> data, float mainLine_slope, float mainLine_origin, Vector2 pivot)
            {
                float perpendicularLine_slope = -1f / mainLine_slope;
                float perpendicularLine_origin = pivot.y - perpendicularLine_slope * pivot.x;
                return 2f * Mathf.Sqrt(4.6f * Analysis_Manager.Variance(data.Select(x => DistanceToLine(x, perpendicularLine_slope, perpendicularLine_origin)).ToList()));
            }
        }


        public AnalysisData analysisData;
        /// <summary>
        /// Update adds a sample only while this is true.
        /// </summary>
        public bool recording = false;

        /// <summary>
        /// Found by type and may be null; Update looks again while it is missing.
        /// </summary>
        Atom_PosturographicReport posturographicReport;

        void Start()
        {
            // Lets WantsToQuit veto the application quit.
            Application.wantsToQuit += WantsToQuit;
            posturographicReport = FindObjectOfType<Atom_PosturographicReport>();
            ClearData();
            recording = false;
        }
        void Update()
        {
            if (recording)
            {
                // One sample per frame: the real centre of gravity and the main camera's local
                // height.
                analysisData.AddPosition( StaticVR_Manager.GetRealCoG() , Camera.main.transform.localPosition.y);
            }

            if (posturographicReport == null)
            {
                posturographicReport = FindObjectOfType<Atom_PosturographicReport>();
            }
        }

        /// <summary>
        /// Discards all samples without changing the recording flag.
        /// </summary>
        public static void ClearData()
        {
            Instance.analysisData = new AnalysisData();
        }

        public static void ExportData()
        {
            if (Instance.posturographicReport != null)
            {
                Instance.posturographicReport.ExportReport();
            }
            else
            {
                Debug.LogError("Can't export report !");
            }
        }

        public static void StartRecording()
        {
            // A new data object resets startDate, so the duration, the speeds and the 60-second
            // cap count from here.
            Instance.analysisData = new AnalysisData();
            Instance.recording = true;
        }

        public static void StopRecording()
        {
            // The flag is cleared before exporting, so Update adds no more samples during the
            // export.
            Instance.recording = false;
            ExportData();
        }

        private bool WantsToQuit()
        {
            // Returning false cancels the quit. A quit during a recording stops it and, when no
            // export is running, starts ExportReportAndQuit; a quit during an export is refused.
            if (recording || (Instance.posturographicReport != null && Instance.posturographicReport.ExportationInProgress()))
            {
                recording = false;
                if (Instance.posturographicReport != null && !Instance.posturographicReport.ExportationInProgress())
                {
                    Instance.posturographicReport.ExportReportAndQuit();
                }
                return false;
            }
            return true;
        }

        public static AnalysisData GetAnalysisData()
        {
            // Compiles on every call, so the returned data reflects every sample kept so far.
            Instance.analysisData.Compile();
            return Instance.analysisData;
        }

        /// <summary>
        /// Adds with dynamic dispatch starting from default(T), so T needs a + operator at run time
        /// (float and Vector2 here); an empty list gives default(T).
        /// </summary>
        public static T Somme<T>(List<T> data)
        {
            dynamic sum = default(T);
            foreach (var item in data)
                sum += item;
            return (T)sum;
        }
        /// <summary>
        /// Same summation divided by Count; an empty float list gives 0/0, which is NaN.
        /// </summary>
        public static T Average<T>(List<T> data)
        {
            dynamic a = default(T);
            foreach (var item in data)
                a += item;
            return a / data.Count;
        }
        /// <summary>
        /// Population variance, dividing by Count: for [1, 3] the mean is 2 and the result is (1 +
        /// 1) / 2 = 1. Null or empty input gives 0.
        /// </summary>
        public static float Variance(List<float> data)
        {
            if (data == null || data.Count == 0)
                return 0;
            float average = Average(data);
            float v = 0;
            foreach (float dot in data)
                v += Mathf.Pow(dot - average, 2);

            return v / data.Count;
        }

        public static float StandardDeviation(List<float> data)
        {
            return Mathf.Sqrt(Variance(data));
        }
        /// <summary>
        /// Returns the sum of the products of deviations, without dividing by Count.
        /// </summary>
        public static float Covariance(List<Vector2> data)
        {
            Vector2 average = Average(data);
            float covariance = 0f;
            foreach (var dot in data)
                covariance += (dot.x - average.x) * (dot.y - average.y);

            return covariance;
        }
        /// <summary>
        /// Ordinary least squares of y on x. For (0,0), (1,2), (2,4): n = 3, Σxy = 10, Σx = 3, Σxx
        /// = 5 and Σy = 6, so slope = (30 - 18) / (15 - 9) = 2 and origin = (6 - 6) / 3 = 0. The
        /// fitted line passes through the mean point.
        /// </summary>
        public static void GetLinearRegression(List<Vector2> data, out float slope, out float origin)
        {
            if (data == null || data.Count == 0)
            {
                slope = 0;
                origin = 0;
                return;
            }

            float sum_xy = Somme(data.Select(x => x.x * x.y).ToList());
            float sum_x = Somme(data.Select(x => x.x).ToList());
            float sum_xx = Somme(data.Select(x => x.x * x.x).ToList());
            float sum_y = Somme(data.Select(x => x.y).ToList());

            slope = (data.Count * sum_xy - sum_x * sum_y) / (data.Count * sum_xx - Mathf.Pow(sum_x, 2));
            origin = (sum_y - slope * sum_x) / data.Count;
        }
        /// <summary>
        /// Angle in radians of the direction (1, slope) from the x axis, so slope 1 gives π/4.
        /// Infinite slopes are handled first because that direction vector can't be built from
        /// them.
        /// </summary>
        public static float GetLineTilt(float linearSlope)
        {
            if (float.IsInfinity(linearSlope))
                return Mathf.PI / 2f;
            if (float.IsNegativeInfinity(linearSlope))
                return -Mathf.PI / 2f;
            return -Vector2.SignedAngle(new Vector2(1f, linearSlope), Vector2.right) * Mathf.Deg2Rad;
        }

        /// <summary>
        /// The line y = slope*x + origin is rewritten as slope*x - y + origin = 0 for the
        /// point-to-line distance formula. The distance is signed (positive below the line), so
        /// that its variance is the spread across the line.
        /// </summary>
        public static float DistanceToLine(Vector2 point, float slope, float origin)
        {
            float a = slope;
            float b = -1f;
            float c = origin;
            return (a * point.x + b * point.y + c) / (Mathf.Sqrt(a * a + b * b));
        }

        /// <summary>
        /// Counter-clockwise rotation by rad: (1, 0) turned by π/2 gives about (0, 1).
        /// </summary>
        public static Vector2 Rotate(Vector2 v, float rad)
        {
            float sin = Mathf.Sin(rad);
            float cos = Mathf.Cos(rad);

            float tx = v.x;
            float ty = v.y;
            v.x = (cos * tx) - (sin * ty);
            v.y = (sin * tx) + (cos * ty);
            return v;
        }

        /// <summary>
        /// Rotates about ellipseCenter instead of the origin.
        /// </summary>
        public static Vector2 RotateToward(Vector2 x, Vector2 ellipseCenter, float rad)
        {
            return Rotate(x - ellipseCenter, rad) + ellipseCenter;
        }

        /// <summary>
        /// The centre is the mean sample, and the first guess at the main axis is the regression
        /// line, which passes through that centre.
        /// </summary>
        public static Ellipse GetConfidenceEllipse(List<Vector2> data)
        {
            Vector2 ellipseCenter = Average(data);

            float mainLine_slope, mainLine_origin;
            GetLinearRegression(data, out mainLine_slope, out mainLine_origin);
            float mainTilt = GetLineTilt(mainLine_slope);

            float secondTilt_slope, secondTilt_origin;
            // Fits the cloud again after turning it 90° about the centre.
            GetLinearRegression(data.Select(x => RotateToward(x, ellipseCenter, Mathf.PI / 2f)).ToList(), out secondTilt_slope, out secondTilt_origin);

            // A rotated fit within 30° of horizontal means the cloud itself runs near vertical,
            // where regressing y on x fits poorly. The main line is then the rotated fit turned
            // back: slope -1/s through the centre. For example, s = 0.2 (tilt 11.3°) gives a main
            // slope of -5, about -78.7°.
            if (Mathf.Abs(GetLineTilt(secondTilt_slope)) < 30f * Mathf.Deg2Rad)
            {
                mainLine_slope = -1f / secondTilt_slope;
                mainLine_origin = ellipseCenter.y - mainLine_slope * ellipseCenter.x;
                mainTilt = GetLineTilt(mainLine_slope);
            }

            // Length is the spread along the main line, measured across its perpendicular through
            // the centre; width is the spread across the main line.
            float length = Ellipse.GetEllipseLength_ConfidenceRegion90(data, mainLine_slope, mainLine_origin, ellipseCenter);
            float width = Ellipse.GetEllipseWidth_ConfidenceRegion90(data, mainLine_slope, mainLine_origin);
            return new Ellipse(ellipseCenter, length, width, mainTilt);
        }

    }
}
