using System.Windows.Forms;

namespace torsaFen
{
    /// <summary> A window part that handles main-window keys before MainView does. </summary>
    public interface IHotkeyHandler
    {
        // True when the key was handled; MainView then stops asking the other handlers.
        bool HandleKeyEvent(KeyEventArgs e);
    }
}
