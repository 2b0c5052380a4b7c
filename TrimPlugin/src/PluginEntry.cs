using DarkUI.Docking;
using GDPlugin;

namespace TrimPlugin
{
    /// <summary>
    /// The class the host's plug-in loader creates: puts "Trim" under Tools and opens TrimConfig.
    /// </summary>
    public class PluginEntry : IPlugin
    {
        public string Name => "Trim";
        public string MenuPath => "Tools/Trim";
        public string InsertAfter => "";
        public bool isWidget => false;
        public DarkDockContent pluginUI { get; private set; }

        // A closed TrimConfig has detached its timer for good, so every Run builds a new page.
        public void Run()
        {
            pluginUI = new TrimConfig();
        }

        public void RunOnStart()
        {
        }

        public void RunOnClose()
        {
        }
    }
}
