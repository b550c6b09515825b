using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace ScanfieldSuite.Tests
{
    /// <summary>
    /// Mono has no PresentationFramework, PresentationCore or System.Xaml. Types that name WPF types in their fields or
    /// virtual members only load when those assemblies resolve, so they are loaded from the .NET Framework reference
    /// assemblies copied into wpf-ref/, with the ReferenceAssemblyAttribute renamed so that Mono accepts them.
    /// Mono's own WindowsBase lacks types that WPF's Visual needs, so WPF's references to WindowsBase are pointed at the
    /// reference WindowsBase (as "WindowsBasX"), while everyone else keeps Mono's.
    /// WPF itself still does not run; only the non-WPF members of such types can be called.
    /// </summary>
    internal static class WpfResolver
    {
        private static readonly string[] Names = { "PresentationFramework", "PresentationCore", "System.Xaml", "WindowsBasX" };
        private static bool installed;

        public static void Install()
        {
            if (installed || Type.GetType("Mono.Runtime") == null) return;
            installed = true;
            Assembly.Load("WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var name = new AssemblyName(args.Name).Name;
                if (Array.IndexOf(Names, name) < 0) return null;
                var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wpf-ref", (name == "WindowsBasX" ? "WindowsBase" : name) + ".dll");
                if (!File.Exists(file)) return null;
                var bytes = File.ReadAllBytes(file);
                Replace(bytes, "ReferenceAssemblyAttribute\0", "ReferenceAssemblyAttributX\0");
                if (name != "WindowsBasX") Replace(bytes, "WindowsBase\0", "WindowsBasX\0");
                return Assembly.Load(bytes);
            };
        }

        /// <summary>Runs a call that ends in WPF: under Mono, where WPF does not run, its failure is let pass.</summary>
        public static void WhereWpfRuns(Action action)
        {
            try { action(); }
            catch (Exception) when (Type.GetType("Mono.Runtime") != null) { }
        }

        private static void Replace(byte[] bytes, string fromText, string toText)
        {
            var from = Encoding.ASCII.GetBytes(fromText);
            var to = Encoding.ASCII.GetBytes(toText);
            for (int i = 0; i <= bytes.Length - from.Length; i++)
            {
                int j = 0;
                while (j < from.Length && bytes[i + j] == from[j]) j++;
                if (j == from.Length) Array.Copy(to, 0, bytes, i, to.Length);
            }
        }
    }
}
