namespace torsaFen.Forms
{
    /// <summary> The update service's answer: the latest published version, e.g. "1.2.3.4". </summary>
    public class SoftwareVersion
    {
        public string Version { get; set; }
    }
}
