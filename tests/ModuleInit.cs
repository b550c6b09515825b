namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace ScanfieldSuite.Tests
{
    internal static class ModuleInit
    {
        /// <summary>Runs when the test assembly loads, before any test touches a type that names WPF.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() => WpfResolver.Install();
    }
}
