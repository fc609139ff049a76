/*
 * Drives a four-cylinder motion seat over a serial port from a worker thread. Activate starts
 * Thread through a ThreadController, and Thread runs a state machine beginning in
 * MotionVRState_Research, calling Process about every 11 ms until a state stops it. The states
 * call back into OpenSerialPort and the Send methods. Each Send method builds a hex byte frame,
 * appends a CRC-16 XMODEM checksum and the 55 00 trailer, and writes it through
 * SendHexToMotionVRSerialPort. The port in _serialPort is shared by all these calls and is null
 * whenever it is closed or failed to open. WantsToQuit delays quitting until the state machine has
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    public class DynamicPlatformDevice_MotionVR : DynamicPlatformDevice_Base
    {
        /// <summary>
        /// Created once by Activate and reused afterwards; it runs Thread off the main thread.
        /// </summary>
        protected ThreadController _threadController;
        /// <summary>
        /// Null when no port is open: OpenSerialPort sets it and CloseSerialPort always clears it,
        /// so callers test IsSerialPortReady or null before using it.
        /// </summary>
        protected SerialPort _serialPort;

        public override void Awake()
        {
            base.Awake();
            // Left null so that the first Activate call creates the controller.
            _threadController = null;
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Runs on the worker thread and replaces the idle state machine built in Awake with one
        /// that starts by searching for the port.
        /// </summary>
        protected virtual void Thread()
        {
            // With usage Disabled the thread ends at once and the idle machine from Awake stays in
            // place, so GetState keeps reporting Disabled.
            if (MotionVR_Manager.Instance.usage == Usage.Disabled)
                return;
            if (MotionVR_Manager.Verbose)
                Debug.Log("[MotionVR] Thread started !");
            _threadStateMachine = new StateMachine(new MotionVRState_Research());
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // Loops until a state returns a StateMachine.Stop, which the Research and Closure
            // states do.
            while (_threadStateMachine.IsRunning())
            {
                _threadStateMachine.Process();

                //21fps = 1000/21f = 47.619f;
                //60fps = 1000/60f = 16.666f;
                //Used for throttling, if Device can't handle the framerate
                if (sw.ElapsedMilliseconds < 20f / 1.8f) //approximative 11.111111f = 90fps
                {
                    // Pads each iteration to about 11.11 ms (20/1.8). For example, a Process call
                    // that took 4 ms is followed by a sleep of RoundToInt(7.11) = 7 ms. A call
                    // taking 12 ms or more gets no sleep.
                    System.Threading.Thread.Sleep(Mathf.RoundToInt(20f / 1.8f - sw.ElapsedMilliseconds));
                }
                // Restarted after the sleep, so the next check measures only the next Process
                // call.
                sw.Restart();
            }
        }

        public override void Activate()
        {
            if (MotionVR_Manager.Verbose)
                Debug.Log("[MotionVR] Activate");
            // Repeated calls are harmless: the controller is created once, and the thread is
            // started only when it is not already running.
            if (_threadController == null)
            {
                _threadController = ThreadController.Instantiate(transform, "MotionVR_ThreadController");
                if (MotionVR_Manager.Verbose)
                    Debug.Log("[MotionVR] Activation : Thread controller creation");
            }
                
            if (!_threadController.IsRunning())
            {                 
                _threadController.StartThread(Thread, null, false);
                if (MotionVR_Manager.Verbose)
                    Debug.Log("[MotionVR] Activation : Thread controller started!");
            }            
        }

        public override State GetState()
        {
            return base.GetState();
        }

        /// <summary>
        /// Sends whatever MotionVR_Manager reports as the modifiers to send; the Running state
        /// calls this each iteration while the port is ready.
        /// </summary>
        internal void SendCurrentDataToMotionVR()
        {
            SendDataToMotionVR(MotionVR_Manager.GetLogicalModifierToSend());
        }

        /// <summary>
        /// Sends a type 01 frame carrying a speed coefficient from 0 to 1. The states send 0.02
        /// before driving to neutral or zero, and 1 when leaving initialization.
        /// </summary>
        internal void SendInitToMotionVR(float speedCoefficient)
        {
            // Scales the coefficient to 0..0xFFFF and writes four hex digits. For example, 0.02
            // gives RoundToInt(1310.7) = 1311 = "051F", split below into bytes 05 and 1F. Values
            // outside 0..1 clamp to 0000 or FFFF.
            string str_speed = (Mathf.RoundToInt(Mathf.Clamp(speedCoefficient * 0xFFFF, 0, 0xFFFF))).ToString("X4");

            List<string> hexadecimalCommands = new List<string>{
                "AA", //Header 1
                "01", //Type command
                "04", //Cmd length
                (str_speed).Substring(0,2), //1st byte speed data
                (str_speed).Substring(2,2), //2nd byte speed data
                "00", //Speed5, unsed
                "00", //Mode, unused for now
                "00", //Timer1, unused for now
                "00", //Timer2, unused for now
                "00", //ForceDamp1, unused for now
            };

            string hex_command_string = string.Join(" ", hexadecimalCommands);
            // The checksum covers every byte from the AA header to the last payload byte. Its four
            // digits are appended high byte first, followed by the 55 00 trailer, which is outside
            // the checksum.
            string CRC = Get_CRC_16_CCITT_XMODEM(hex_command_string);
            hexadecimalCommands.Add(CRC.Substring(0, 2));
            hexadecimalCommands.Add(CRC.Substring(2, 2));
            hexadecimalCommands.Add("55"); //end data
            hexadecimalCommands.Add("00"); //end

            // A failed write is logged and rethrown as a CommunicationException, which the states'
            // Enter methods catch and log.
            try
            {
                // A missing port returns false here, so the verbose log line is skipped without an
                // exception.
                if (SendHexToMotionVRSerialPort(hexadecimalCommands.ToArray()) && MotionVR_Manager.Verbose)
                    Debug.Log("[MotionVR] Initialized with speed : " + speedCoefficient);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                throw new CommunicationException("Can't send initialisation string (" + e.Message + ")");
            }
        }
        /// <summary>
        /// Turns a pitch, roll and heave pose into four cylinder lengths and sends them as a type
        /// 02 frame. Surge is ignored, and a failed write throws CommunicationException.
        /// </summary>
        internal void SendDataToMotionVR(LogicalModifiers modifiers)
        {
            //Step 1 : Compute cylinder size from logical values
            float[] cylinderSize = new float[4];
            // Row 0 holds the pitch sign and row 1 the roll sign for each cylinder, giving
            // cylinders 0..3 the pairs (-1,-1), (-1,+1), (+1,+1) and (+1,-1). So positive pitch
            // lengthens cylinders 2 and 3, and positive roll lengthens cylinders 1 and 2.
            float[,] signs = new float[,]
            {
                    {-1, -1, 1, 1},
                    {-1, 1, 1, -1}
            };
            for (int i = 0; i < 4; i++)
            {
                cylinderSize[i] = GetCylinderSize(modifiers, signs[0, i], signs[1, i]);
            }

            //Step 2 : Convert this size to a hexadecimal value (and clamp it)
            int[] cylinderCommand = new int[4];
            for (int i = 0; i < 4; i++)
            {
                // Maps a length in metres over 0.2 onto 0..0xFFFF. Neutral 0.125 gives
                // RoundToInt(40959.375) = 40959 = 9FFF, the 0.05 floor gives 16384 = 4000, and the
                // 0.2 ceiling gives 65535.
                cylinderCommand[i] = Mathf.RoundToInt((cylinderSize[i] / 0.2f) * (0xFFFF));
            }

            //Convert values to string hexadecimal values
            string[] values = new string[4];
            for (int i = 0; i < 4; i++)
            {
                // The 0x0200..0xFC01 clamp caps the 0.2 ceiling at FC01, and X4 yields exactly
                // four digits, one byte pair per cylinder.
                values[i] = Mathf.Clamp(cylinderCommand[i], 512, 0xFC01).ToString("X4");
            }

            //Step 3 : Construct the command
            List<string> hexadecimalCommands = new List<string>{
                "AA", //Header 1
                "02", //Type command
                (values[0]).Substring(0,2), //1st byte cylinder 1
                (values[0]).Substring(2,2), //2nd byte cylinder 1
                (values[1]).Substring(0,2), //1st byte cylinder 2
                (values[1]).Substring(2,2), //2nd byte cylinder 2
                (values[2]).Substring(0,2), //1st byte cylinder 3
                (values[2]).Substring(2,2), //2nd byte cylinder 3
                (values[3]).Substring(0,2), //1st byte cylinder 4
                (values[3]).Substring(2,2) //2nd byte cylinder 4
            };

            string hex_command_string = string.Join(" ", hexadecimalCommands);
            string CRC = Get_CRC_16_CCITT_XMODEM(hex_command_string);
            hexadecimalCommands.Add(CRC.Substring(0, 2)); //Byte 11
            hexadecimalCommands.Add(CRC.Substring(2, 2)); //Byte 12
            hexadecimalCommands.Add("55"); //Byte 13
            hexadecimalCommands.Add("00"); //End of Command

            try
            {
                // The pose is recorded as sent only when a write actually happened; surge is
                // recorded as 0 because this frame carries no surge value.
                if (SendHexToMotionVRSerialPort(hexadecimalCommands.ToArray()))
                    MotionVR_Manager.SetSentLogicalModifiers(modifiers.Pitch, modifiers.Roll, modifiers.Heave, 0);
            }
            catch (Exception e)
            {
                // Nothing is logged here, because SendHexToMotionVRSerialPort has already logged
                // the underlying exception before wrapping it.
                throw new CommunicationException("Can't send data string (" + e.Message + ")");
            }
        }

        /// <summary>
        /// Sends cylinder values as given, skipping the pose maths. The array needs at least four
        /// entries, each clamped like the computed ones, so the Closure state's all-zero array goes
        /// out as four 0200 values.
        /// </summary>
        internal void SendRawDataToMotionVR(int[] cylinderLogicalValues)
        {
            //Se référer au manuel Motion VR-PMS-1000-manuel-V3.1.pdf
            //Convert values to string hexadecimal values
            string[] values = new string[4];
            for (int i = 0; i < 4; i++)
            {
                values[i] = Mathf.Clamp(cylinderLogicalValues[i], 512, 0xFC01).ToString("X4");
            }

            //Step 3 : Construct the command
            List<string> hexadecimalCommands = new List<string>{
                "AA", //Header 1
                "02", //Type command
                (values[0]).Substring(0,2), //1st byte cylinder 1
                (values[0]).Substring(2,2), //2nd byte cylinder 1
                (values[1]).Substring(0,2), //1st byte cylinder 2
                (values[1]).Substring(2,2), //2nd byte cylinder 2
                (values[2]).Substring(0,2), //1st byte cylinder 3
                (values[2]).Substring(2,2), //2nd byte cylinder 3
                (values[3]).Substring(0,2), //1st byte cylinder 4
                (values[3]).Substring(2,2) //2nd byte cylinder 4
            };

            string hex_command_string = string.Join(" ", hexadecimalCommands);
            string CRC = Get_CRC_16_CCITT_XMODEM(hex_command_string);
            hexadecimalCommands.Add(CRC.Substring(0, 2)); //Byte 11
            hexadecimalCommands.Add(CRC.Substring(2, 2)); //Byte 12
            hexadecimalCommands.Add("55"); //Byte 13
            hexadecimalCommands.Add("00"); //End of Command

            try
            {
                // The false returned for a missing port is ignored, so a skipped frame looks the
                // same as a sent one to the caller.
                SendHexToMotionVRSerialPort(hexadecimalCommands.ToArray());
            }
            catch (Exception e)
            {
                throw new CommunicationException("Can't send data string (" + e.Message + ")");
            }
        }        

        //Send cmd
        internal bool SendHexToMotionVRSerialPort(string[] hexCommandArray)
        {
            try
            {
                // A missing port is reported through the return value rather than an exception;
                // the send methods above log or record a command only when it was sent.
                if (_serialPort == null)
                {
                    Debug.LogError("Trying to send a message to a null serial port ! Ready : " + IsSerialPortReady());

                    return false;
                }
                
                //Convert Hex string array to byte array
                byte[] byteArray = GetBytesFromHex(hexCommandArray);

                // Writes the whole frame in one call. Errors from a closed port, or from a
                // malformed hex element above, land in the catch below.
                _serialPort.Write(byteArray, 0, byteArray.Length);

                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                throw new CommunicationException("[MotionVR] Can't send message : " + e.Message);
            }
        }        

        internal float GetCylinderSize(LogicalModifiers modifiers, float signPitch, float signRoll)
        {
            //modifiers.Pitch              : [-1 , 1]
            //modifiers.Roll               : [-1 , 1]
            //modifiers.Heave              : [-1 , 1]

            float coefPitch = 0.15f / (Mathf.Tan(MaxPitchAmplitude / 2 * Mathf.Deg2Rad));
            // With coefPitch above, a full input of 1 moves a cylinder by exactly 0.15/2 = 0.075,
            // because coef × tan(Max/2) = 0.15 for any amplitude. Inputs between 0 and 1 follow
            // the tangent curve.
            float coefRoll = 0.15f / (Mathf.Tan(MaxRollAmplitude / 2 * Mathf.Deg2Rad));
            // Neutral length 0.125 plus the three offsets, clamped to 0.05..0.2. With defaults,
            // Pitch 1 alone gives 0.2 for sign +1 and 0.05 for sign -1. Pitch 1 with Roll 1 on
            // cylinder 2 gives 0.275, which clamps to 0.2.
            return Mathf.Clamp(0.125f
            + signPitch * (coefPitch) * Mathf.Tan((MaxPitchAmplitude / 2) * modifiers.Pitch * Mathf.Deg2Rad) / 2
            + signRoll * (coefRoll) * Mathf.Tan((MaxRollAmplitude / 2) * modifiers.Roll * Mathf.Deg2Rad) / 2
            + (modifiers.Heave) * (MaxHeaveAmplitude / 2),
            0.05f,
            0.2f);

        }        

        /// <summary>
        /// Each element must parse as a base-16 value from 0 to FF, otherwise Convert.ToByte
        /// throws.
        /// </summary>
        internal static byte[] GetBytesFromHex(string[] Hex)
        {
            byte[] StringByte = new byte[Hex.Length];
            for (int i = 0; i < Hex.Length; i++)
            {
                StringByte[i] = Convert.ToByte(Hex[i], 16);
            }
            return StringByte;
        }        

        //https://www.developpez.net/forums/d1099366/dotnet/langages/c-sharp/calcul-crc16-c/
        /// <summary>
        /// Méthode de calcul du CRC-16 CCITT sous norme XMODEM.
        /// </summary>
        /// <param name="hexaString">Chaîne de caractère source sur laquelle le CRC sera calculé</param>
        /// <returns>Renvoi le résultat du CRC en chaîne de caractère</returns>
        internal static string Get_CRC_16_CCITT_XMODEM(string hexaString)
        {
            // After spaces are removed, the digits are read two at a time, so the input needs an
            // even digit count; with an odd count the last Substring throws.
            hexaString = hexaString.Replace(" ", "");
            //Conversion de la chaîne de caractère en un tableau d'octets
            byte[] hexaBytes = Enumerable.Range(0, hexaString.Length)
                                        .Where(x => x % 2 == 0)
                                        .Select(x => Convert.ToByte(hexaString.Substring(x, 2), 16))
                                        .ToArray();    

            //Pré-calcul du CRC sur 8bits
            UInt16 crc, tmp;
            // Builds the 256-entry table for polynomial 0x1021 on each call. Entry n is the CRC of
            // the single byte n from a zero start, shifted most significant bit first.
            UInt16[] preCalcul = new UInt16[256];
            for (int cpt = 0; cpt < preCalcul.Length; cpt++)
            {
                crc = 0; 

                tmp = (UInt16)(cpt << 8);

                for (int i = 0; i < 8; i++)
                {
                    if (((crc ^ tmp) & 0x8000) != 0)
                    {
                        crc = (UInt16)((crc << 1) ^ 0x1021);
                    }
                    else
                    {
                        crc <<= 1;
                    }

                    tmp <<= 1;
                }

                preCalcul[cpt] = crc;
            }

            //Calcul du CRC
            ushort val = 0;

            //Boucle sur le tableau d'octets
            for (int cpt = 0; cpt < hexaBytes.Length; cpt++)
            {
                // The high byte of the running CRC is XORed with the next data byte to pick the
                // entry, while the low byte shifts up. The start value is 0 and no final XOR is
                // applied, as in XMODEM.
                val = (UInt16)((val << 8) ^ preCalcul[(val >> 8) ^ (0xFF & hexaBytes[cpt])]);
            }

            // Four uppercase hex digits, which callers split into the high and low bytes.
            return val.ToString("X4");
        }

        /// <summary>
        /// Closes any open port first, so each repeated call, as from the Research state, reopens
        /// the port from scratch.
        /// </summary>
        internal void OpenSerialPort(int index)
        {            
            try
            {
                CloseSerialPort();

                if (MotionVR_Manager.Verbose)
                    Debug.Log("[MotionVR] Try to open serial port : " + index);

                // The \\.\ prefix is the Windows device path form, which also reaches ports
                // numbered above 9.
                string portName = @"\\.\COM" + index;
                _serialPort = new SerialPort(portName);
                
                // 19200 baud, 8 data bits, no parity, two stop bits, RTS and DTR raised, no flow
                // control.
                _serialPort.BaudRate = 19200;
                _serialPort.DataBits = 8;
                _serialPort.Parity = Parity.None;
                _serialPort.StopBits = StopBits.Two;
                _serialPort.RtsEnable = true;
                _serialPort.Handshake = Handshake.None;
                _serialPort.DtrEnable = true;

                _serialPort.Open();
                if(MotionVR_Manager.Verbose)
                    Debug.Log("[MotionVR] Serial port " + portName + " opened !");
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so callers see a failure only as
                // IsSerialPortReady returning false.
                if(MotionVR_Manager.Verbose)
                    Debug.LogException(e);
                CloseSerialPort();
            }
        }

        internal SerialPort GetSerialPort()
        {
            return _serialPort;
        }

        internal bool IsSerialPortReady()
        {
            // The states use this to choose between reopening the port and sending.
            return _serialPort != null && _serialPort.IsOpen;
        }

        internal void CloseSerialPort()
        {
            if (MotionVR_Manager.Verbose)
                Debug.Log("[MotionVR] Want to close serial port");
            
            // Close runs only on an open port, but the field ends up null in every case, so a port
            // object that never opened is dropped too.
            if(IsSerialPortReady())
                _serialPort.Close();
            else
            {
                if(MotionVR_Manager.Verbose)
                    Debug.Log("[MotionVR] Erreur SerialPort already closed");                
            }

            _serialPort = null;            
            if (MotionVR_Manager.Verbose)
                Debug.Log("[MotionVR] SerialPort closed");
        }

        public override bool WantsToQuit()
        {
            // Quitting is refused while the state machine runs, leaving the Closure state time to
            // send its frames. Once it stops with Quitting, the base Update calls
            // Application.Quit.
            if (_threadStateMachine.IsRunning())
                return false;
            
            if (_threadController != null && _threadController.IsRunning())
            {                
                // The worker thread is stopped only after its state machine has stopped.
                _threadController.StopThread();
            }
            return true;
        }

        public override void OnApplicationQuit()
        {
        }

    }
}
