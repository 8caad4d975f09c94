/*
 * Collects the concrete types in an assembly that can be assigned to T, and skips assemblies whose
 * full name contains an ignored fragment.
 */
using System.Reflection;

namespace EyeTracking.Utilities
{
    internal static class AssemblyUtilities
    {
        private static readonly string[] IgnoredAssemblies = new string[]
        {
            "Il2Cpp", "Unity", "Mono", "Security"
        };

        internal static List<Type> GetTypes<T>(Assembly assembly)
        {
            List<Type> types = new List<Type>();
            string name = assembly.FullName ?? "";
            foreach (string ignored in IgnoredAssemblies)
            {
                // Substring match, so a name such as "UnityEngine.CoreModule" is skipped.
                if (name.Contains(ignored))
                    return types;
            }
            
            Type[] assemblyTypes;
            try
            {
                assemblyTypes = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Keeps the types that did load; entries that failed are null and are filtered out
                // below.
                assemblyTypes = e.Types;
            }

            foreach (Type type in assemblyTypes)
            {
                if (type is null || type.IsAbstract || type.IsInterface) continue;
                if (typeof(T).IsAssignableFrom(type))
                    types.Add(type);
            }
            return types;
        }
    }
}
