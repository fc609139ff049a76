using System;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// Linear Kalman filter over a measured value and its derivatives. The state is (value, speed,
    /// acceleration, jerk); the model keeps the first 1 to 4 of them and holds the others at zero.
    /// Between two dates the state moves by its Taylor expansion, and each kept component takes
    /// processNoise * dt of variance. The measurement is the value alone, with variance
    /// confidenceMeasure. The initial value is as sure as a measurement and its derivatives are
    /// taken as exact until noise is added, so even a first step of years (a baseline stored long
    /// ago) keeps the covariance well scaled. Apply runs on a plate's reader thread while
    /// PredictWithoutChange runs on the main thread, so both take the same lock.
    /// </summary>
    public class KalmanFilter
    {
        public enum KalmanModel
        {
            CONSTANT_POSITION,
            CONSTANT_SPEED,
            CONSTANT_ACCELERATION,
            CONSTANT_JERK
        }

        private readonly object _lock = new object();
        private KalmanModel _model;
        private float _processNoise;
        private float _confidenceMeasure;
        private DateTime _date;
        private double[] _x = new double[4];
        private double[,] _p = new double[4, 4];

        public KalmanFilter(Vector4 initialState, KalmanModel model, float processNoise, float confidenceMeasure, DateTime date)
        {
            _model = model;
            _processNoise = processNoise;
            _confidenceMeasure = confidenceMeasure;
            _date = date;
            double[] state = { initialState.x, initialState.y, initialState.z, initialState.w };
            for (int i = 0; i < Size; i++)
                _x[i] = state[i];
            _p[0, 0] = confidenceMeasure;
        }

        private int Size
        {
            get { return (int)_model + 1; }
        }

        public float GetProcessNoise()
        {
            return _processNoise;
        }

        public void SetProcessNoise(float processNoise)
        {
            _processNoise = processNoise;
        }

        public float GetConfidenceMesure()
        {
            return _confidenceMeasure;
        }

        public void SetConfidenceMesure(float confidenceMeasure)
        {
            _confidenceMeasure = confidenceMeasure;
        }

        /// <summary>
        /// Predicts the state to date, then corrects it with the value measured at that date.
        /// </summary>
        public void Apply(float value, DateTime date)
        {
            lock (_lock)
            {
                double dt = (date - _date).TotalSeconds;
                double[,] f = Transition(dt);
                _x = Multiply(f, _x);

                // P = F P F' + Q
                double[,] p = new double[4, 4];
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        for (int k = 0; k < 4; k++)
                            for (int l = 0; l < 4; l++)
                                p[i, j] += f[i, k] * _p[k, l] * f[j, l];
                for (int i = 0; i < Size; i++)
                    p[i, i] += _processNoise * Math.Abs(dt);

                // The measurement reads the value only, so the gain is P's first column over S.
                double s = p[0, 0] + _confidenceMeasure;
                double innovation = value - _x[0];
                double[] gain = new double[4];
                for (int i = 0; i < 4; i++)
                {
                    gain[i] = p[i, 0] / s;
                    _x[i] += gain[i] * innovation;
                }
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++)
                        _p[i, j] = p[i, j] - gain[i] * p[0, j];
                _date = date;
            }
        }

        /// <summary>
        /// The state extrapolated to date, leaving the filter as it is; x is the value.
        /// </summary>
        public Vector4 PredictWithoutChange(DateTime date)
        {
            lock (_lock)
            {
                double[] x = Multiply(Transition((date - _date).TotalSeconds), _x);
                return new Vector4((float)x[0], (float)x[1], (float)x[2], (float)x[3]);
            }
        }

        /// <summary>
        /// F[i, j] = dt^(j - i) / (j - i)! for the kept components, zero elsewhere.
        /// </summary>
        private double[,] Transition(double dt)
        {
            double[,] f = new double[4, 4];
            for (int i = 0; i < Size; i++)
            {
                double term = 1;
                for (int j = i; j < Size; j++)
                {
                    f[i, j] = term;
                    term *= dt / (j - i + 1);
                }
            }
            return f;
        }

        private static double[] Multiply(double[,] m, double[] v)
        {
            double[] result = new double[4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    result[i] += m[i, j] * v[j];
            return result;
        }
    }
}
