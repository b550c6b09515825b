// Stand-in for the marking host's plug-in model (OBNELIN.Marker.Plugin): plug-in base, metadata, providers and the
// plug-in manager that finds plug-in types in the assemblies beside the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using OBNELIN.Marker.Plugin.GUI;

namespace OBNELIN.Marker.Plugin
{
    /// <summary>Offered by a plug-in assembly: the plug-in types it brings to the host.</summary>
    public interface IPluginsProvider
    {
        IList<Type> PluginTypes { get; }
    }

    /// <summary>Describes a plug-in type or instance.</summary>
    public class Metadata
    {
        public string ShortLabel { get; set; }
        public string Description { get; set; }
    }

    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            PluginMetadata = new Metadata { ShortLabel = GetType().Name };
        }

        public Metadata PluginMetadata { get; set; }

        /// <summary>Wraps the plug-in's own settings control for the given view id in the host's settings view.</summary>
        public PluginSettingsView ShowUI(string id) => new PluginSettingsView { CustomSettingsView = DoShowUI(id) };

        /// <summary>Hands an edited settings view back to the plug-in.</summary>
        public void ShowUICallback(PluginSettingsView settingsView) => DoShowUICallback(settingsView);

        /// <summary>A plug-in without settings shows no control.</summary>
        protected virtual Control DoShowUI(string id) => null;

        protected virtual void DoShowUICallback(PluginSettingsView settingsView)
        {
        }
    }

    /// <summary>
    /// Finds the plug-in types offered by the <see cref="IPluginsProvider"/> classes of the assemblies in the host's
    /// folder, grouped by the host base class each one derives from.
    /// </summary>
    public class PluginManager
    {
        private Dictionary<Type, IDictionary<Type, Metadata>> _pluginMap;

        public IDictionary<Type, IDictionary<Type, Metadata>> GetPluginMap()
        {
            if (_pluginMap != null)
                return _pluginMap;
            _pluginMap = new Dictionary<Type, IDictionary<Type, Metadata>>();
            var hostAssembly = typeof(BasePlugin).Assembly;
            var folder = Path.GetDirectoryName(hostAssembly.Location);
            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                Assembly assembly;
                try { assembly = Assembly.LoadFrom(file); }
                catch (BadImageFormatException) { continue; } // not a managed assembly
                if (assembly != hostAssembly && !assembly.GetReferencedAssemblies().Any(n => n.Name == hostAssembly.GetName().Name))
                    continue;
                foreach (var providerType in ExportedTypes(assembly).Where(n => n.IsClass && !n.IsAbstract && IsPluginsProvider(n)))
                {
                    var provider = (IPluginsProvider)Activator.CreateInstance(providerType);
                    foreach (var pluginType in provider.PluginTypes)
                    {
                        var baseType = pluginType.BaseType;
                        while (baseType != null && baseType.Assembly != hostAssembly)
                            baseType = baseType.BaseType;
                        if (baseType == null)
                            continue;
                        if (!_pluginMap.TryGetValue(baseType, out var plugins))
                            _pluginMap[baseType] = plugins = new Dictionary<Type, Metadata>();
                        plugins[pluginType] = new Metadata { ShortLabel = pluginType.Name };
                    }
                }
            }
            return _pluginMap;
        }

        private static IEnumerable<Type> ExportedTypes(Assembly assembly)
        {
            try { return assembly.GetExportedTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(n => n != null && n.IsPublic); } // types naming WPF do not load under Mono
        }

        private static bool IsPluginsProvider(Type type)
        {
            try { return typeof(IPluginsProvider).IsAssignableFrom(type); }
            catch (TypeLoadException) { return false; } // a type that cannot load here (a WPF view under Mono) offers no plug-ins
        }
    }
}
