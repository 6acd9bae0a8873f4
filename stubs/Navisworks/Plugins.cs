// Stand-in for the Navisworks .NET API (Autodesk.Navisworks.Api.*) used by the DalnoLor plug-in; in memory, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Autodesk.Navisworks.Api.Plugins
{
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name, string developerId)
        {
            Name = name;
            DeveloperId = developerId;
        }

        public string Name { get; }

        public string DeveloperId { get; }

        public string DisplayName { get; set; }

        public string ToolTip { get; set; }
    }

    public class DockPanePluginAttribute : Attribute
    {
        public DockPanePluginAttribute(int preferredWidth, int preferredHeight)
        {
            PreferredWidth = preferredWidth;
            PreferredHeight = preferredHeight;
        }

        public int PreferredWidth { get; }

        public int PreferredHeight { get; }

        public bool FixedSize { get; set; }
    }

    // The ribbon is the host's; nothing here reads these.
    public class RibbonLayoutAttribute : Attribute
    {
        public RibbonLayoutAttribute(string resourceName)
        {
        }
    }

    public class RibbonTabAttribute : Attribute
    {
        public RibbonTabAttribute(string id)
        {
        }

        public string DisplayName { get; set; }
    }

    public class CommandAttribute : Attribute
    {
        public CommandAttribute(string id)
        {
        }

        public string Icon { get; set; }

        public string LargeIcon { get; set; }

        public string DisplayName { get; set; }

        public string ToolTip { get; set; }

        public string ExtendedToolTip { get; set; }
    }

    public abstract class Plugin
    {
    }

    public abstract class CommandHandlerPlugin : Plugin
    {
        public abstract int ExecuteCommand(string name, params string[] parameters);
    }

    public abstract class EventWatcherPlugin : Plugin
    {
        public abstract void OnLoaded();

        public abstract void OnUnloading();
    }

    public abstract class DockPanePlugin : Plugin
    {
        private Form m_window;

        public abstract Control CreateControlPane();

        public abstract void DestroyControlPane(Control pane);

        /// <summary>The host shows the pane in a window of its own, made when first shown.</summary>
        public bool Visible
        {
            get => m_window != null && m_window.Visible;
            set
            {
                if (value && m_window == null)
                {
                    var size = GetType().GetCustomAttribute<DockPanePluginAttribute>();
                    var pane = CreateControlPane();
                    pane.Dock = DockStyle.Fill;
                    m_window = new Form()
                    {
                        Text = GetType().GetCustomAttribute<PluginAttribute>().DisplayName,
                        Width = size.PreferredWidth,
                        Height = size.PreferredHeight,
                    };
                    m_window.Controls.Add(pane);
                    m_window.FormClosed += (s, e) =>
                    {
                        DestroyControlPane(pane);
                        m_window = null;
                    };
                }

                if (m_window != null)
                {
                    m_window.Visible = value;
                }
            }
        }
    }

    public class PluginRecord
    {
        private readonly Type m_type;

        internal PluginRecord(Type type)
        {
            m_type = type;
        }

        public bool IsEnabled => true;

        public Plugin LoadedPlugin { get; private set; }

        public Plugin LoadPlugin()
        {
            LoadedPlugin = (Plugin)Activator.CreateInstance(m_type);
            (LoadedPlugin as EventWatcherPlugin)?.OnLoaded();
            return LoadedPlugin;
        }
    }

    public class DockPanePluginRecord : PluginRecord
    {
        internal DockPanePluginRecord(Type type) : base(type)
        {
        }
    }

    public class ApplicationPlugins
    {
        private readonly Dictionary<string, PluginRecord> m_records = new Dictionary<string, PluginRecord>();

        /// <summary>Finds a plug-in by its id, "Name.DeveloperId".</summary>
        public PluginRecord FindPlugin(string id) => m_records.TryGetValue(id, out var record) ? record : null;

        /// <summary>Registers the plug-ins of an assembly as the host does at start; event watchers load at once.</summary>
        public void AddPluginAssembly(string fileName)
        {
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(fileName).GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that cannot load here (WPF views under Mono) are left out; the plug-ins load.
                types = e.Types.Where(t => t != null).ToArray();
            }

            foreach (var type in types)
            {
                var attribute = type.GetCustomAttribute<PluginAttribute>();
                if (attribute == null)
                {
                    continue;
                }

                var record = Derives(type, typeof(DockPanePlugin)) ? new DockPanePluginRecord(type) : new PluginRecord(type);
                m_records[attribute.Name + "." + attribute.DeveloperId] = record;
                if (Derives(type, typeof(EventWatcherPlugin)))
                {
                    record.LoadPlugin();
                }
            }
        }

        // Walks the base types: IsAssignableFrom would make Mono load the whole class, WPF fields and all.
        private static bool Derives(Type type, Type baseType) => type != null && (type == baseType || Derives(type.BaseType, baseType));
    }
}
