/*
 * Scene component for the force plate: it activates the plate at start when activeOnStart is set
 * and exposes a public Tare that forwards to the internal StaticVR_Manager.Tare. Its nested
 * LineRenderer keeps a ten-second history of values and redraws a UILineRenderer plot from it each
 * time a value is added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace LorreNix.PlatformPackage
{
    public class StaticVR_Controller : Singleton<StaticVR_Controller>
    {
        public bool activeOnStart = true;

        private void Start()
        {
            if (activeOnStart)
                StaticVR_Manager.Activate();
        }

        public void Tare()
        {
            StaticVR_Manager.Tare();
        }

        private Vector2 ClampedAnchor(Vector2 anchor)
        {
            return new Vector2(Mathf.Clamp01(anchor.x), Mathf.Clamp01(anchor.y));
        }

        /// <summary>
        /// Inside this class the nested type hides UnityEngine.LineRenderer; it wraps a
        /// UILineRenderer from UnityEngine.UI.Extensions.
        /// </summary>
        [Serializable]
        public class LineRenderer
        {
            public UILineRenderer lineRenderer;

            public List<Tuple<DateTime, float>> values = new List<Tuple<DateTime, float>>();

            public void AddValue(float value)
            {
                values.Add(new Tuple<DateTime, float>(DateTime.Now, value));

                // Drops samples ten seconds old or older, oldest first, so the plot covers a
                // sliding ten-second window.
                while (values.Count > 0 && (DateTime.Now - values[0].Item1).TotalSeconds >= 10d)
                    values.RemoveAt(0);

                if (values.Count == 0)
                {
                    lineRenderer.Points = new Vector2[]
                    {
                        new Vector2(0, 0),
                        new Vector2(1, 0)
                    };
                }
                else
                {
                    List<Vector2> points = new List<Vector2>();

                    foreach (var candidate in values)
                    {
                        // Age maps to x from 1 (now) down to 0 (ten seconds ago): a sample 2.5 s
                        // old sits at x 0.75.
                        float x = 1f - (float)((DateTime.Now - candidate.Item1).TotalSeconds / 10);
                        // Values in [-1, 1] map to y in [0, 1]: 0.4 gives 0.7, and a NaN result is
                        // drawn at 0.
                        float y = (candidate.Item2 / 2) + 0.5f;
                        points.Add(new Vector2(x, float.IsNaN(y) ? 0 : y));
                    }

                    // Extra first point at x = 0, at the oldest point's height, keeps the plot
                    // anchored to the left edge before ten seconds of data exist.
                    points.Insert(0, new Vector2(0, points[0].y));

                    lineRenderer.Points = points.ToArray();
                }
            }
        }
    }
}
