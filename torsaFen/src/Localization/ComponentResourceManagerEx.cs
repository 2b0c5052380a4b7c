using System.ComponentModel;
using System.Windows.Forms;

namespace Localization
{
    public static class ComponentResourceManagerEx
    {
        /// <summary>
        /// Applies the localized resources of the current UI culture ("&lt;Name&gt;.&lt;Property&gt;") to the
        /// control, its tool-strip items with their drop-downs, and its child controls.
        /// </summary>
        public static void ApplyResource(ComponentResourceManager resources, Control control)
        {
            if (!string.IsNullOrEmpty(control.Name))
                resources.ApplyResources(control, control.Name);
            if (control is ToolStrip strip)
            {
                foreach (ToolStripItem item in strip.Items)
                    ApplyResource(resources, item);
            }
            foreach (Control child in control.Controls)
                ApplyResource(resources, child);
        }

        private static void ApplyResource(ComponentResourceManager resources, ToolStripItem item)
        {
            if (!string.IsNullOrEmpty(item.Name))
                resources.ApplyResources(item, item.Name);
            if (item is ToolStripDropDownItem dropDown)
            {
                foreach (ToolStripItem subItem in dropDown.DropDownItems)
                    ApplyResource(resources, subItem);
            }
        }
    }
}
