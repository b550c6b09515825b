using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace RtcPluginHost
{
    /// <summary>
    /// Mono has no PresentationFramework, PresentationCore or System.Xaml. Types that name WPF types in their fields or
    /// virtual members only load when those assemblies resolve, so they are loaded from the .NET Framework reference
    /// assemblies copied into wpf-ref/, with the ReferenceAssemblyAttribute renamed so that Mono accepts them.
    /// WPF itself still does not run; only the non-WPF members of such types can be called.
    /// </summary>
    internal static class WpfResolver
    {
        private static readonly string[] Names = { "PresentationFramework", "PresentationCore", "System.Xaml" };
        private static bool installed;

        public static void Install()
        {
            if (installed || Type.GetType("Mono.Runtime") == null) return;
            installed = true;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var name = new AssemblyName(args.Name).Name;
                if (Array.IndexOf(Names, name) < 0) return null;
                var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wpf-ref", name + ".dll");
                if (!File.Exists(file)) return null;
                var bytes = File.ReadAllBytes(file);
                var from = Encoding.ASCII.GetBytes("ReferenceAssemblyAttribute\0");
                var to = Encoding.ASCII.GetBytes("ReferenceAssemblyAttributX\0");
                for (int i = 0; i <= bytes.Length - from.Length; i++)
                {
                    int j = 0;
                    while (j < from.Length && bytes[i + j] == from[j]) j++;
                    if (j == from.Length) Array.Copy(to, 0, bytes, i, to.Length);
                }
                return Assembly.Load(bytes);
            };
        }
    }
}
