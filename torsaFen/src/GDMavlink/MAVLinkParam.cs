/*
 * Holds vehicle parameters by name and converts each between the real number kept in Value and the
 * float that carries it on the wire. FromWire decodes a received float by reinterpreting its four
 * bytes according to the parameter type, ToWire does the reverse before sending, and
 * MAVLinkParamList keeps the decoded parameters in a thread-safe dictionary keyed by name.
 */
using System;
using System.Collections.Concurrent;

namespace torsaFen.GDMavlink
{
    /// <summary>
    /// A vehicle parameter. Integer parameters travel inside PARAM_VALUE/PARAM_SET's float field byte
    /// for byte (PX4 encoding); Value is always the real number.
    /// </summary>
    public class MAVLinkParam
    {
        public string Name { get; }
        public double Value { get; set; }
        public MAVLink.MAV_PARAM_TYPE Type { get; }

        public MAVLinkParam(string name, double value, MAVLink.MAV_PARAM_TYPE type)
        {
            Name = name;
            Value = value;
            Type = type;
        }

        public double GetValue() => Value;

        /// <summary>
        /// Gives the numeric value narrowed to float, not the wire encoding, so an integer
        /// parameter must go through ToWire before it is sent.
        /// </summary>
        public static explicit operator float(MAVLinkParam param) => (float)param.Value;

        public static MAVLinkParam FromWire(string name, float wire, MAVLink.MAV_PARAM_TYPE type)
        {
            // BitConverter reads and writes in the machine's byte order on both sides, so the pair
            // round-trips: ToWire(1000, UINT16) fills the first two bytes, and FromWire reads 1000
            // back from those same two bytes.
            byte[] b = BitConverter.GetBytes(wire);
            double value;
            switch (type)
            {
                case MAVLink.MAV_PARAM_TYPE.UINT8: value = b[0]; break;
                case MAVLink.MAV_PARAM_TYPE.INT8: value = (sbyte)b[0]; break;
                case MAVLink.MAV_PARAM_TYPE.UINT16: value = BitConverter.ToUInt16(b, 0); break;
                case MAVLink.MAV_PARAM_TYPE.INT16: value = BitConverter.ToInt16(b, 0); break;
                case MAVLink.MAV_PARAM_TYPE.UINT32: value = BitConverter.ToUInt32(b, 0); break;
                case MAVLink.MAV_PARAM_TYPE.INT32: value = BitConverter.ToInt32(b, 0); break;
                // Float types and any type not listed travel as the plain number, with no
                // reinterpretation.
                default: value = wire; break;
            }
            return new MAVLinkParam(name, value, type);
        }

        public static float ToWire(double value, MAVLink.MAV_PARAM_TYPE type)
        {
            // Starts zeroed, so the bytes that a narrow type leaves unused stay zero in the sent
            // float.
            byte[] b = new byte[4];
            switch (type)
            {
                case MAVLink.MAV_PARAM_TYPE.UINT8: b[0] = (byte)value; break;
                case MAVLink.MAV_PARAM_TYPE.INT8: b[0] = (byte)(sbyte)value; break;
                case MAVLink.MAV_PARAM_TYPE.UINT16: BitConverter.GetBytes((ushort)value).CopyTo(b, 0); break;
                case MAVLink.MAV_PARAM_TYPE.INT16: BitConverter.GetBytes((short)value).CopyTo(b, 0); break;
                case MAVLink.MAV_PARAM_TYPE.UINT32: BitConverter.GetBytes((uint)value).CopyTo(b, 0); break;
                case MAVLink.MAV_PARAM_TYPE.INT32: BitConverter.GetBytes((int)value).CopyTo(b, 0); break;
                default: return (float)value;
            }
            return BitConverter.ToSingle(b, 0);
        }

        public override string ToString() => Name + " = " + Value;
    }

    /// <summary> The parameters received from the vehicle; an unknown name reads as null. </summary>
    public class MAVLinkParamList
    {
        private readonly ConcurrentDictionary<string, MAVLinkParam> items = new ConcurrentDictionary<string, MAVLinkParam>();

        public MAVLinkParam this[string name]
        {
            get { MAVLinkParam p; return items.TryGetValue(name, out p) ? p : null; }
            // Overwrites any parameter already stored under the same name.
            set { items[name] = value; }
        }

        public bool ContainsKey(string name) => items.ContainsKey(name);
    }
}
