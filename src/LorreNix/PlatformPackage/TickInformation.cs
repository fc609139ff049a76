using System;
using System.Collections.Generic;
using System.Globalization;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// One sample of a plate: the load on each corner in kg and the time it was read. The corner
    /// loads are public fields so that platforms.cfg stores the baselines.
    ///
    /// Frame layout, 17 bytes, all values unsigned big-endian:
    ///   0-2    FF FF FE   start of frame
    ///   3-4    sample counter, counting up by one per frame and wrapping at 65535
    ///   5-7    front left load, in grams
    ///   8-10   front right load, in grams
    ///   11-13  rear left load, in grams
    ///   14-16  rear right load, in grams
    /// 24 bits of grams reach 16777 kg. A load's top byte stays below FE for any load under
    /// 16646 kg, so FF FF FE can never appear inside the data of a frame.
    /// </summary>
    [Serializable]
    public class TickInformation
    {
        public float tick;
        public float frontLeft;
        public float frontRight;
        public float rearLeft;
        public float rearRight;
        public DateTime realTime;

        public TickInformation() : this(DateTime.Now, 0, 0, 0, 0, 0) { }

        public TickInformation(DateTime realTime, float tick, float frontLeft, float frontRight, float rearLeft, float rearRight)
        {
            this.realTime = realTime;
            this.tick = tick;
            this.frontLeft = frontLeft;
            this.frontRight = frontRight;
            this.rearLeft = rearLeft;
            this.rearRight = rearRight;
        }

        /// <summary>
        /// Reads a whole frame given as two-digit hex strings, marker included.
        /// </summary>
        public TickInformation(List<string> hexStrings) : this(DateTime.Now,
            ReadValue(hexStrings, 3, 2),
            ReadValue(hexStrings, 5, 3) / 1000f,
            ReadValue(hexStrings, 8, 3) / 1000f,
            ReadValue(hexStrings, 11, 3) / 1000f,
            ReadValue(hexStrings, 14, 3) / 1000f)
        { }

        private static int ReadValue(List<string> hexStrings, int start, int length)
        {
            int value = 0;
            for (int i = start; i < start + length; i++)
                value = (value << 8) | int.Parse(hexStrings[i], NumberStyles.HexNumber);
            return value;
        }

        public float GetWeight(PlatformWeightFlag flag)
        {
            switch (flag)
            {
                case PlatformWeightFlag.Front: return frontLeft + frontRight;
                case PlatformWeightFlag.Rear: return rearLeft + rearRight;
                case PlatformWeightFlag.Left: return frontLeft + rearLeft;
                case PlatformWeightFlag.Right: return frontRight + rearRight;
                default: return GetTotalWeight();
            }
        }

        public float GetTotalWeight()
        {
            return frontLeft + frontRight + rearLeft + rearRight;
        }

        public TimeSpan GetAge()
        {
            return DateTime.Now - realTime;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "[{0:HH:mm:ss.fff} #{1}] FL {2:F3} FR {3:F3} RL {4:F3} RR {5:F3} (total {6:F3} kg)",
                realTime, tick, frontLeft, frontRight, rearLeft, rearRight, GetTotalWeight());
        }

        // The arithmetic works on the corner loads and keeps the time and counter of the left
        // operand, which is what the smoothing and the tare subtraction need.
        public static TickInformation operator +(TickInformation a, TickInformation b)
        {
            return new TickInformation(a.realTime, a.tick, a.frontLeft + b.frontLeft, a.frontRight + b.frontRight, a.rearLeft + b.rearLeft, a.rearRight + b.rearRight);
        }

        public static TickInformation operator -(TickInformation a, TickInformation b)
        {
            return new TickInformation(a.realTime, a.tick, a.frontLeft - b.frontLeft, a.frontRight - b.frontRight, a.rearLeft - b.rearLeft, a.rearRight - b.rearRight);
        }

        public static TickInformation operator *(float k, TickInformation a)
        {
            return new TickInformation(a.realTime, a.tick, k * a.frontLeft, k * a.frontRight, k * a.rearLeft, k * a.rearRight);
        }

        public static TickInformation operator /(TickInformation a, float k)
        {
            return new TickInformation(a.realTime, a.tick, a.frontLeft / k, a.frontRight / k, a.rearLeft / k, a.rearRight / k);
        }
    }
}
