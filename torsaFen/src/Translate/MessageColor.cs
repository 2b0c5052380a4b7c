using System.Drawing;

namespace Translate
{
    /// <summary> Colours of one message severity; Color.Empty keeps the window's own colour. </summary>
    public class MessageColor
    {
        public Color TextColor { get; set; }
        public Color BackgroundColor { get; set; }
    }
}
