namespace torsaFen
{
    public partial class MAVLinkSensors
    {
        public bool Battery
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(33554432)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(33554432)] = value; }
        }

        public bool PrearmCheck
        {
            get { return bitArray[ConvertValuetoBitmaskOffset(268435456)]; }
            set { bitArray[ConvertValuetoBitmaskOffset(268435456)] = value; }
        }
    }
}
