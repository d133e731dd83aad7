using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DRARAVAN.Reflection
{
    /// <summary>
    /// Keeps the assemblies whose types the library may create by reflection (network messages).
    /// </summary>
    public static class ReflectionTools
    {
        private static List<Assembly> _assemblies = new List<Assembly>();
        private static int _version;

        /// <summary>
        /// Registers assemblies; registering one twice has no effect.
        /// </summary>
        public static void RegisterAssembly(params Assembly[] assemblies)
        {
            lock (_assemblies)
            {
                foreach (Assembly assembly in assemblies)
                {
                    if (assembly != null && !_assemblies.Contains(assembly))
                    {
                        _assemblies.Add(assembly);
                        _version++;
                    }
                }
            }
        }

        internal static int Version { get { return _version; } }

        /// <summary>
        /// Every concrete subclass of baseType in the registered assemblies, ordered by full name so
        /// that the order is the same on every machine.
        /// </summary>
        internal static List<Type> FindSubclasses(Type baseType)
        {
            lock (_assemblies)
            {
                return _assemblies.SelectMany(a => a.GetTypes())
                    .Where(t => !t.IsAbstract && baseType.IsAssignableFrom(t))
                    .Distinct()
                    .OrderBy(t => t.FullName, StringComparer.Ordinal)
                    .ToList();
            }
        }
    }
}
