using DarkUI.Docking;

namespace GDPlugin
{
    /// <summary>
    /// A plug-in found in the plug-ins folder. MainView puts it in the menu at MenuPath and docks
    /// its pluginUI. A plug-in may also have a public Image property "Icon" for its menu item.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }
        // "Root/Item" puts the item into the top menu Root; a path without '/' goes under "Plugins".
        string MenuPath { get; }
        // Name of the top-menu item after which a new root menu is inserted (may be empty).
        string InsertAfter { get; }
        // A widget is a tool window created at start; otherwise Run() creates pluginUI on demand.
        bool isWidget { get; }
        DarkDockContent pluginUI { get; }

        void Run();
        void RunOnStart();
        void RunOnClose();
    }
}
