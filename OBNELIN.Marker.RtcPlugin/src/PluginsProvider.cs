/*
 * Reports SLRTCScanController as the single plugin type this assembly provides to the plugin host.
 */
using System;
using System.Collections.Generic;
using OBNELIN.Marker.Plugin;

namespace OBNELIN.Marker.RtcPlugin
{
	/// <summary>
	/// Provides the implementing plugin
	/// </summary>
	public class PluginsProvider : OBNELIN.Marker.Plugin.IPluginsProvider
	{
		public IList<Type> PluginTypes { get; } = new List<Type>(1) {typeof(SLRTCScanController)};
	}
}
