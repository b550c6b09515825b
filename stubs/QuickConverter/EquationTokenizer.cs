// Stand-in for QuickConverter's EquationTokenizer: the registry of namespaces and extension-method classes
// that binding expressions may name.
using System;
using System.Collections.Generic;

namespace QuickConverter
{
    public static class EquationTokenizer
    {
        private static readonly HashSet<string> namespaces = new HashSet<string>();
        private static readonly HashSet<Type> extensionMethodTypes = new HashSet<Type>();

        /// <summary>Makes the types of the namespace of <paramref name="type"/> known to expressions.</summary>
        public static void AddNamespace(Type type)
        {
            lock (namespaces) namespaces.Add(type.Namespace);
        }

        /// <summary>Makes the extension methods declared by <paramref name="type"/> known to expressions.</summary>
        public static void AddExtensionMethods(Type type)
        {
            lock (extensionMethodTypes) extensionMethodTypes.Add(type);
        }
    }
}
