/*
 * Handles key presses in the main window. The registered hotkey handlers get each key first. Only
 * a key that none of them took falls through to the built-in Ctrl shortcuts for mission undo and
 * redo, and to PageUp and PageDown without modifiers, which zoom the map.
 */
using System.Windows.Forms;

namespace torsaFen
{
    public partial class MainView : Form
    {
        // Keymap action defines.
        private void ParsekeyAction(object sender, KeyEventArgs e)
        {
            // Pass a key to the registered hotkey handlers first
            foreach (IHotkeyHandler hotkeyHandler in hotkeyHandlers)
            {
                // The first handler that returns true ends the loop, so later handlers never see
                // that key.
                if (hotkeyHandler.HandleKeyEvent(e))
                {
                    e.Handled = true;
                    break;
                }
            }
            // A key a handler took is not handled again here.
            if (!e.Handled)
            {
                // This is an exact match, so Ctrl+Shift+Z or Ctrl+Alt+Y fall into neither branch
                // and do nothing here.
                if (e.Modifiers == Keys.Control)
                {
                    switch (e.KeyCode)
                    {
                        // Preventing default Ctrl +C,Ctrl+V,Ctrl+E,Ctrl+W,Ctrl+X.
                        case Keys.C:
                        case Keys.V:
                        case Keys.E:
                            // These keys are caught here and get no action.
                            break;
                        case Keys.Z:
                            // Undo is refused while a connected vehicle is armed; with no
                            // connection it always runs, and redo below follows the same rule.
                            if (MavConnection != null)
                            {
                                if (MavConnection.CurrentState.IsVehicleArmed)
                                    break;
                            }
                            Mission.Undo();
                            break;
                        case Keys.Y:
                            if (MavConnection != null)
                            {
                                if (MavConnection.CurrentState.IsVehicleArmed)
                                    break;
                            }
                            Mission.Redo();
                            break;
                        case Keys.W:
                        case Keys.X:
                            break;
                    }
                }
                else if (e.Modifiers == Keys.None)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.PageUp:
                            _dockMap.MainMap.Zoom++;
                            break;
                        case Keys.PageDown:
                            _dockMap.MainMap.Zoom--;
                            break;
                    }
                }
            }
        }
    }
}
