/*
 * Drives one force plate over a serial port and turns its byte stream into balance readings. The
 * constructor seeds a Kalman smoother with the stored baseline and starts a background thread.
 * That thread sends setup commands and starts the data flow, then loops reading one byte at a
 * time. It assembles frames into TickInformation samples for the smoother and re-sends the start
 * command every 30 s. Callers on other threads read centre of gravity and weights from the
 * smoother, each minus the side's baseline in PlatformsConfiguration.Singleton, which Tare
 * overwrites and saves. Close or an exception ends the loop and releases the port.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Newtonsoft.Json;
using System.IO.Ports;

namespace LorreNix.PlatformPackage
{
    [Serializable]
    public class KFORCEPlate
    {
        public enum Side
        {
            Left,
            Right
        }

        private SerialPort _serialPort;
        private Side _side;

        /// <summary>
        /// Set by StartDataFlow and cleared by StopDataFlow; the read loop runs only while it is
        /// true, and the CoG getters return zero when it is false.
        /// </summary>
        private bool _dataFlow;
        /// <summary>
        /// Stays false until the first StartDataFlow, so IsDataFlow and IsActive report the plate
        /// as live while it is still starting up.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Time of the last start command; the loop re-sends it once this is more than 30 s old.
        /// </summary>
        private DateTime _lastWakeUpSent;
        private Thread _thread;
        /// <summary>
        /// Buffer of two-digit uppercase hex strings, one per byte read, consumed and trimmed by
        /// ReadDataFlow.
        /// </summary>
        private List<string> _receivedHexStrings = new List<string>();

        private KalmanSmoothing smoothingClass = new KalmanSmoothing();

        public KFORCEPlate(SerialPort serialPort, Side side)
        {
            _isInitialized = false;
            _serialPort = serialPort;
            _side = side;
            _dataFlow = false;
            _lastWakeUpSent = DateTime.Now;
            // Seeding with the baseline makes the first smoothed readings equal to it, so values
            // minus baseline start near zero and stay under minimalWeight until real samples
            // arrive. The Kalman setup reads its settings through a cast of
            // StaticVR_Manager.CurrentForcePlateDevice to ForcePlateDevice_KFORCEPlates, so that
            // device must already be set.
            smoothingClass.AddTickInformation(GetBaseline());
            _thread = new Thread(Thread);
            _thread.Start();
        }

        private void Thread()
        {
            try
            {
                // Setup order is frequency, then protocol, then the start of the data flow.
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.SET_FREQUENCY_75HZ);
                ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_SOLVIRA_PROTOCOL);
                StartDataFlow();
                _receivedHexStrings.Clear();
                // One byte is read per pass, so a frame becomes a sample only on the pass that
                // reads its closing marker; the loop exits at the next check after _dataFlow goes
                // false.
                while (_dataFlow)
                {
                    TickInformation tickInformation = ReadDataFlow();
                    if (tickInformation != null)
                        smoothingClass.AddTickInformation(tickInformation);

                    // Re-checked so no start command goes out after a stop that happened during
                    // the blocking read.
                    if (_dataFlow)
                    {
                        if ((DateTime.Now - _lastWakeUpSent).TotalSeconds > 30f)
                            WakeUp();
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogError("[StaticVR - " + _side + "] Exception catched !");
                Debug.LogException(e);

                // Only an open port is stopped and closed; in every case _thread is then set to
                // null, which makes IsActive false.
                if (_serialPort != null && _serialPort.IsOpen)
                {
                    StopDataFlow();
                    _serialPort.Close();
                    _serialPort = null;
                }
            }
            _thread = null;
        }

        internal SerialPort GetSerialPort()
        {
            return _serialPort;
        }

        internal Vector2 GetRawCoG()
        {
            if (!_dataFlow)
                return Vector2.zero;

            // Uses the latest unsmoothed sample. Example after baseline removal: right 30, front
            // 45, total 60 gives (0.5, 0.75) * 2 - 1 = (0, 0.5). Equal halves give 0 on an axis,
            // and all weight on one side gives 1 when the weights are non-negative.
            TickInformation tickInformation = smoothingClass.GetRawTickInformation() - GetBaseline();

            // Totals under StaticVR_Manager.Instance.minimalWeight give zero, which also avoids
            // dividing by a zero or tiny total.
            if (tickInformation.GetTotalWeight() < StaticVR_Manager.Instance.minimalWeight)
                return Vector2.zero;
            else
            {
                float leftRight = tickInformation.GetWeight(PlatformWeightFlag.Right) / tickInformation.GetTotalWeight();
                float frontBack = tickInformation.GetWeight(PlatformWeightFlag.Front) / tickInformation.GetTotalWeight();
                return new Vector2(leftRight, frontBack) * 2f - Vector2.one;
            }
        }
        internal Vector2 GetCoG(DateTime date)
        {
            if (!_dataFlow)
                return Vector2.zero;

            // Same mapping as GetRawCoG, but on the smoother's estimate for the given time.
            TickInformation tickInformation = smoothingClass.GetSmoothedTickInformation(date) - GetBaseline();

            if (tickInformation.GetTotalWeight() < StaticVR_Manager.Instance.minimalWeight)
                return Vector2.zero;
            else
            {
                float leftRight = tickInformation.GetWeight(PlatformWeightFlag.Right) / tickInformation.GetTotalWeight();
                float frontBack = tickInformation.GetWeight(PlatformWeightFlag.Front) / tickInformation.GetTotalWeight();
                return new Vector2(leftRight, frontBack) * 2f - Vector2.one;
            }
        }
        internal float GetWeight(DateTime date, PlatformWeightFlag flag)
        {
            // Reads the smoothed estimate at date minus the baseline. Unlike the CoG getters it
            // does not check _dataFlow, and it returns 0 whenever the total is under
            // minimalWeight.
            TickInformation tickInformation = smoothingClass.GetSmoothedTickInformation(date) - GetBaseline();

            if (tickInformation.GetTotalWeight() < StaticVR_Manager.Instance.minimalWeight)
                return 0;
            else
                return tickInformation.GetWeight(flag);
        }

        /// <summary>
        /// Raw sample with no baseline removed; Tare stores this same value as the baseline.
        /// </summary>
        internal TickInformation GetRawTickInformation()
        {
            return smoothingClass.GetRawTickInformation();
        }

        internal bool IsDataFlow()
        {
            // True before the first start, so a plate that is still starting up is not treated as
            // stopped.
            return _dataFlow || !_isInitialized;
        }

        internal void StartDataFlow()
        {
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
            _dataFlow = true;
            _lastWakeUpSent = DateTime.Now;
            _isInitialized = true;
            if (StaticVR_Manager.Verbose)
                Debug.Log("Data flow started on platform " + _side);
        }

        /// <summary>
        /// Re-sends the start command without touching _dataFlow; the loop calls it after 30 s
        /// without one.
        /// </summary>
        internal void WakeUp()
        {
            ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.START_DATAFLOW);
            _lastWakeUpSent = DateTime.Now;
        }

        internal void StopDataFlow()
        {
            // Send failures are swallowed so _dataFlow is cleared even when the port can no longer
            // be written.
            try { ForcePlateDevice_KFORCEPlates.SendMessageToPort(_serialPort, StaticVRByteCode.STOP_DATAFLOW); }
            catch (Exception) { }
            _dataFlow = false;
            if (StaticVR_Manager.Verbose)
                Debug.Log("Data flow stopped on platform " + _side);
        }

        private TickInformation ReadDataFlow()
        {
            // Blocks until a byte arrives; each byte is stored as two uppercase hex digits, for
            // example 254 becomes FE.
            string hexValue = _serialPort.ReadByte().ToString("X2");
            _receivedHexStrings.Add(hexValue);

            if (_receivedHexStrings.Count > 4)
            {
                // FF FF FE marks a frame boundary. Everything before the marker is cut out as one
                // frame, and the marker stays in the buffer as the first three entries of the next
                // frame.
                if (_receivedHexStrings[_receivedHexStrings.Count - 3] == "FF" &&
                    _receivedHexStrings[_receivedHexStrings.Count - 2] == "FF" &&
                    _receivedHexStrings[_receivedHexStrings.Count - 1] == "FE")
                {
                    List<string> tickStrings = _receivedHexStrings.GetRange(0, _receivedHexStrings.Count - 3);
                    _receivedHexStrings.RemoveRange(0, _receivedHexStrings.Count - 3);
                    try
                    {
                        // A frame is accepted only as 17 entries starting with the marker: 3
                        // marker bytes plus 14 data bytes. The chunk before the first marker after
                        // startup usually lacks the leading marker and is dropped. Parse errors
                        // are logged and give null.
                        if (tickStrings.Count == 17 && tickStrings[0] == "FF" &&
                            tickStrings[1] == "FF" && tickStrings[2] == "FE")
                        {
                            return new TickInformation(tickStrings);
                        }
                    }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            return null;
        }

        internal void Close()
        {
            // The stop command is sent only on an open port with data flowing. The field is nulled
            // in every case, so IsActive turns false.
            if (_serialPort != null && _serialPort.IsOpen)
            {
                if (_dataFlow) StopDataFlow();
                _serialPort.Close();
            }
            _serialPort = null;
        }

        internal bool IsActive()
        {
            // Active means the thread has not finished, the port is still held, and data is
            // flowing or startup is not yet done.
            return _thread != null && _serialPort != null && (_dataFlow || !_isInitialized);
        }

        private TickInformation GetBaseline()
        {
            // Read from the shared configuration on every call, so a Tare takes effect on the next
            // reading; any side other than Left falls back to the right baseline.
            switch (_side)
            {
                case Side.Left: 
                    return PlatformsConfiguration.Singleton.leftBaseline;
                case Side.Right: 
                    return PlatformsConfiguration.Singleton.rightBaseline;
                default: 
                    return PlatformsConfiguration.Singleton.rightBaseline;
            }
        }

        public void Tare()
        {
            // Takes the latest raw, unsmoothed sample as this side's zero, stores it in the shared
            // configuration and writes the file at once.
            switch (_side)
            {
                case Side.Left: 
                    Debug.LogWarning("Tare left platfrom : " + smoothingClass.GetRawTickInformation().ToString());
                    PlatformsConfiguration.Singleton.leftBaseline = smoothingClass.GetRawTickInformation();
                    break;
                case Side.Right: 
                    Debug.LogWarning("Tare right platfrom : " + smoothingClass.GetRawTickInformation().ToString());
                    PlatformsConfiguration.Singleton.rightBaseline = smoothingClass.GetRawTickInformation();
                    break;
            }

            PlatformsConfiguration.Save();
        }

        #region Smoothing

        /// <summary>
        /// Base strategy that stores nothing and answers with empty ticks; KFORCEPlate uses the
        /// Kalman subclass.
        /// </summary>
        public class Smoothing
        {
            
            public virtual void AddTickInformation(TickInformation tickInformation) { }

            public virtual TickInformation GetRawTickInformation() 
            {
                return new TickInformation();
            } 

            public virtual TickInformation GetSmoothedTickInformation(DateTime date) 
            { 
                return new TickInformation();
            }
        }

        [Serializable]
        public class SimpleSmoothing : Smoothing
        {
            private List<TickInformation> _tickInformations = new List<TickInformation>();

            public override void AddTickInformation(TickInformation tickInformation)
            {
                _tickInformations.Add(tickInformation);
                // Samples older than 60 s are dropped, the one just added too when it is that old.
                while (_tickInformations.Count > 0 && _tickInformations[0].GetAge().TotalSeconds > 60)
                    _tickInformations.RemoveAt(0);
            }

            public override TickInformation GetRawTickInformation()
            {
                if (_tickInformations.Count == 0) return new TickInformation();
                return _tickInformations[_tickInformations.Count - 1];
            }

            /// <summary>
            /// Weighted average with linear decay: weight = 1 - age / smoothnessDuration. With a 2
            /// s duration, samples aged 0, 0.5 and 1.5 s weigh 1, 0.75 and 0.25, and anything 2 s
            /// or older is skipped.
            /// </summary>
            public override TickInformation GetSmoothedTickInformation(DateTime date)
            {
                float weight = 0;
                TickInformation summedTickInformation = new TickInformation();
                for (int i = _tickInformations.Count - 1; i >= 0; i--)
                {
                    float elementWeight = 1 - (float)_tickInformations[i].GetAge().TotalSeconds / StaticVR_Manager.Instance.smoothnessDuration;
                    if (elementWeight > 0)
                    {
                        summedTickInformation += elementWeight * _tickInformations[i];
                        weight += elementWeight;
                    }
                }
                // With no sample younger than smoothnessDuration, nothing counts: an empty tick.
                return weight > 0 ? summedTickInformation / weight : summedTickInformation;
            }
        }

        [Serializable]
        public class KalmanSmoothing : Smoothing
        {
            /// <summary>
            /// One filter per corner, each null until its first value arrives.
            /// </summary>
            private KalmanFilter frontLeft_kalmanFilter;
            private KalmanFilter frontRight_kalmanFilter;
            private KalmanFilter rearRight_kalmanFilter;
            private KalmanFilter rearLeft_kalmanFilter;
            /// <summary>
            /// Latest unfiltered sample, returned as the raw reading.
            /// </summary>
            private TickInformation _lastTickInformation = new TickInformation();

            public override void AddTickInformation(TickInformation tickInformation)
            {
                AddValueToKalman(ref frontLeft_kalmanFilter, tickInformation.frontLeft, tickInformation.realTime);
                AddValueToKalman(ref frontRight_kalmanFilter, tickInformation.frontRight, tickInformation.realTime);
                AddValueToKalman(ref rearRight_kalmanFilter, tickInformation.rearRight, tickInformation.realTime);
                AddValueToKalman(ref rearLeft_kalmanFilter, tickInformation.rearLeft, tickInformation.realTime);

                _lastTickInformation = tickInformation;
            }

            private void AddValueToKalman(ref KalmanFilter kalmanFilter, float value, DateTime date)
            {
                if (kalmanFilter == null)
                {
                    // The first value only creates the filter, with state (value, 0, 0, 0) and the
                    // current settings; it is not also applied as a measurement.
                    kalmanFilter = new KalmanFilter(
                        new Vector4(value, 0, 0, 0),
                        (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)._kalmanSettings.model,
                        (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)._kalmanSettings.processNoise,
                        (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)._kalmanSettings.confidenceMeasure,
                        date);
                    return;
                }
                
                // Process noise and confidence are re-read on every sample, so changes to the
                // device settings reach running filters; the model is fixed when the filter is
                // created.
                if (kalmanFilter.GetProcessNoise() != (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)._kalmanSettings.processNoise)
                    kalmanFilter.SetProcessNoise((StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)._kalmanSettings.processNoise);
                
                if (kalmanFilter.GetConfidenceMesure() != (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)._kalmanSettings.confidenceMeasure)
                    kalmanFilter.SetConfidenceMesure((StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)._kalmanSettings.confidenceMeasure);
                
                kalmanFilter.Apply(value, date);
            }

            private float GetValueFromKalman(KalmanFilter kalmanFilter, DateTime date)
            {
                if (kalmanFilter == null) return 0;

                // Predicts to the requested time without updating the filter, so reads at any rate
                // leave its state alone; the first component is the corner value.
                return kalmanFilter.PredictWithoutChange(date).x;
            }

            public override TickInformation GetRawTickInformation()
            {
                return _lastTickInformation;
            }

            public override TickInformation GetSmoothedTickInformation(DateTime date)
            {
                // All four corners are predicted for the same date, and a corner with no filter
                // yet reads 0.
                return new TickInformation(date, 0, 0, 0, 0, 0)
                {
                    frontLeft = GetValueFromKalman(frontLeft_kalmanFilter, date),
                    frontRight = GetValueFromKalman(frontRight_kalmanFilter, date),
                    rearLeft = GetValueFromKalman(rearLeft_kalmanFilter, date),
                    rearRight = GetValueFromKalman(rearRight_kalmanFilter, date)
                };
            }
        }

        #endregion
    }
}
