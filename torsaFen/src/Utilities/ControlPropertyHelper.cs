using System.Windows.Forms;

namespace Utilities
{
    public static class ControlPropertyHelper
    {
        /// <summary> Sets a property of a control from any thread. </summary>
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object value)
        {
            if (control.InvokeRequired)
                control.Invoke(new MethodInvoker(() => SetControlPropertyThreadSafe(control, propertyName, value)));
            else
                control.GetType().GetProperty(propertyName).SetValue(control, value, null);
        }
    }
}
