/*
 * Decodes a 32-bit sensor bitmask into named flags and encodes them back. The mask is kept in a
 * 32-bit BitArray. Each property turns its single-bit mask value into a bit index through
 * ConvertValuetoBitmaskOffset and reads or writes that bit, while Value copies the whole array to
 * and from one uint. seen is false on a new instance and becomes true once a mask is supplied
 * through the constructor or Value; setting a single flag does not change it.
 */
using System;
using System.Collections;

namespace torsaFen
{
    /// <summary>
    /// Wraps a 32-bit sensor bitmask, with one property per bit. seen becomes true once a value is
    /// assigned.
    /// </summary>
    public partial class MAVLinkSensors
    {
        /// <summary>
        /// Bit index n holds the mask value 1 &lt;&lt; n, and the default instance has all 32 bits
        /// clear.
        /// </summary>
        BitArray bitArray = new BitArray(32); // 1 bit per sensor

        public bool seen = false;

        /// <summary>
        /// Leaves seen false, so callers can tell that no mask has arrived yet.
        /// </summary>
        public MAVLinkSensors()
        {

        }

        /// <summary>
        /// The cast to int keeps bit 31, so all 32 bits reach the BitArray.
        /// </summary>
        public MAVLinkSensors(uint p)
        {
            // A supplied mask counts as seen even when it is zero.
            seen = true;
            // BitArray(int[]) puts the least significant bit at index 0, so the mask 0x21 sets
            // gyro (bit 0) and gps (bit 5).
            bitArray = new BitArray(new int[] { (int)p });
        }

        public bool gyro
        {
            // Every access rescans up to 32 shifts to turn the mask into an index; gyro's mask 1
            // maps to index 0.
            get { return bitArray[ConvertValuetoBitmaskOffset(1)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(1)] = value; }
        }

        public bool accelerometer
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(2)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(2)] = value; }
        }

        public bool compass
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(4)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(4)] = value; }
        }

        public bool barometer
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(8)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(8)] = value; }
        }

        public bool differential_pressure
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(16)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(16)] = value; }
        }

        public bool gps
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(32)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(32)] = value; }
        }

        public bool optical_flow
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(64)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(64)] = value; }
        }

        public bool VISION_POSITION
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(128)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(128)] = value; }
        }

        public bool LASER_POSITION
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(256)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(256)] = value; }
        }

        public bool GROUND_TRUTH
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(512)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(512)] = value; }
        }

        public bool rate_control
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(1024)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(1024)] = value; }
        }

        public bool attitude_stabilization
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(2048)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(2048)] = value; }
        }

        public bool yaw_position
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(4096)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(4096)] = value; }
        }

        public bool altitude_control
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(8192)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(8192)] = value; }
        }

        public bool xy_position_control
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(16384)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(16384)] = value; }
        }

        public bool motor_control
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(32768)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(32768)] = value; }
        }

        public bool rc_receiver
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(65536)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(65536)] = value; }
        }

        public bool gyro2
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(131072)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(131072)] = value; }
        }

        public bool accel2
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(262144)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(262144)] = value; }
        }

        public bool mag2
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(524288)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(524288)] = value; }
        }

        public bool geofence
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(1048576)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(1048576)] = value; }
        }

        public bool ahrs
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(2097152)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(2097152)] = value; }
        }

        public bool terrain
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(4194304)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(4194304)] = value; }
        }

        public bool revthrottle
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(8388608)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(8388608)] = value; }
        }

        public bool logging
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(16777216)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(16777216)] = value; }
        }

        public bool Battery
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(33554432)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(33554432)] = value; }
        }

        /// <summary>
        /// Mask 268435456 is bit 28. Bits 26, 27 and 29 to 31 have no property here and can be
        /// reached only through Value.
        /// </summary>
        public bool PrearmCheck
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(268435456)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(268435456)] = value; }
        }

        /// <summary>
        /// Maps a single-bit mask to its bit index; for example, 4096 gives 12. Any value that is
        /// not a power of two returns 0, which is the gyro bit.
        /// </summary>
        int ConvertValuetoBitmaskOffset(int input)
        {
            // The loop covers a = 0 to 31. At 31 the shift gives int.MinValue, so only that
            // negative input matches there, and an input of 0 falls through to the default like
            // any other value that is not a power of two.
            int current = 0;
            for (int a = 0; a < 32; a++)
            {
                current = 1 << a;
                if (input == current)
                    return a;
            }
            return 0;
        }

        /// <summary>
        /// The round trip through int[] preserves all 32 bits. ToString shows them in binary
        /// without leading zeros.
        /// </summary>
        public uint Value { 
            get {
                // The array always holds 32 bits, which fill this single int exactly.
                int[] array = new int[1];
                // CopyTo packs index 0 into the lowest bit of the int, mirroring the constructor,
                // so a mask set through Value reads back unchanged.
                bitArray.CopyTo(array, 0);
                return (uint)array[0];
            }
            set
            {
                // Set before the array is replaced, and even for zero, so assigning any mask marks
                // it as received.
                seen = true;
                // Replaces the whole array, so flags that were set one by one before this are
                // lost.
                bitArray = new BitArray(new int[] { (int)value });
            }
        }

        public override string ToString()
        {
            // For 0x21 this gives 100001, and for 0 it gives 0.
            return Convert.ToString(Value, 2);
        }
    }
}
