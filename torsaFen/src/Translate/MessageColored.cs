namespace Translate
{
    /// <summary> A message for the messages window with the colours of its severity. </summary>
    public class MessageColored
    {
        public string Text { get; set; }
        public string Source { get; set; }
        public string Level { get; set; }
        public string Target { get; set; }
        public MessageColor Colors { get; set; }
    }
}
