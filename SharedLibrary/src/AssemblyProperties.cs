using System.Reflection;

namespace SharedLibrary
{
    /// <summary>
    /// The version and build configuration of the running program, or of the assembly that holds
    /// a given object.
    /// </summary>
    public class AssemblyProperties
    {
        private readonly Assembly assembly;

        public AssemblyProperties()
        {
            assembly = Assembly.GetEntryAssembly();
        }

        public AssemblyProperties(object instance)
        {
            assembly = instance.GetType().Assembly;
        }

        public string AssemblyVersionString
        {
            get { return assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// E.g. " Debug", led by a space because the title appends it directly to the version;
        /// empty when the assembly names no configuration.
        /// </summary>
        public string AssemblyConfiguration
        {
            get
            {
                var attribute = assembly.GetCustomAttribute<AssemblyConfigurationAttribute>();
                return string.IsNullOrEmpty(attribute?.Configuration) ? "" : " " + attribute.Configuration;
            }
        }
    }
}
