/*
 * Reads the entry assembly's identity and location, and lists the application domains the runtime
 * host knows about. Each property queries the entry assembly again on every call, so nothing is
 * cached. The text properties return an empty string and Version returns null when there is no
 * entry assembly. AppDomains walks the host's domain enumeration and frees the enumeration handle
 * and the COM host object before returning.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Valvovio
{
    /// <summary>Represents the application.</summary>
    public static class Application
    {
        /// <summary>Gets the description of this application.</summary>
        public static string Description
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                if (assembly == null) return string.Empty;
                // Passing false means only attributes declared on the entry assembly itself are
                // read.
                var attribute = (AssemblyDescriptionAttribute[])assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                // A missing attribute, or anything other than exactly one, gives an empty string
                // rather than an exception.
                return attribute.Length != 1 ? string.Empty : attribute[0].Description;
            }
        }

        /// <summary>Gets the copyright of this application.</summary>
        public static string Copyright
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                if (assembly == null) return string.Empty;
                var attribute = (AssemblyCopyrightAttribute[])assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                return attribute.Length != 1 ? string.Empty : attribute[0].Copyright;
            }
        }

        /// <summary>Gets the version of this application.</summary>
        public static Version Version
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                // Unlike the text properties, the fallback here is null, so callers must check
                // before formatting it.
                return assembly == null ? null : assembly.GetName().Version;
            }
        }

        /// <summary>Gets the title of this application.</summary>
        public static string Title
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                if (assembly == null)
                    return string.Empty;

                var attribute = (AssemblyTitleAttribute[])assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                return attribute.Length != 1 ? string.Empty : attribute[0].Title;
            }
        }

        /// <summary>Gets the executable name of the application.</summary>
        public static string ExecutableName
        {
            // For a Location of C:\app\tool.exe this returns tool.exe, and Path returns C:\app.
            get { return System.IO.Path.GetFileName(Assembly.GetEntryAssembly().Location); }
        }

        /// <summary>Gets the path of the executable application.</summary>
        public static string Path
        {
            get { return System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location); }
        }

        /// <summary>Gets all assemblies referenced by this assembly.</summary>
        public static AssemblyName[] ReferencedAssemblies()
        {
            return Assembly.GetEntryAssembly().GetReferencedAssemblies();
        }

        /// <summary>Gets all loaded application domains.</summary>
        public static Collection<AppDomain> AppDomains()
        {
            var result = new Collection<AppDomain>();
            var pEnum = IntPtr.Zero;
            var corRuntimeHost = new mscoree.CorRuntimeHostClass();
            try
            {
                // EnumDomains stores an enumeration handle in pEnum, which NextDomain reads and
                // the finally block closes.
                corRuntimeHost.EnumDomains(out pEnum);
                object domain = null;
                while (true)
                {
                    // NextDomain sets domain to null once the enumeration is exhausted, which ends
                    // the loop.
                    corRuntimeHost.NextDomain(pEnum, out domain);
                    if (domain == null)
                        break;

                    result.Add((AppDomain)domain);
                }
                return result;
            }
            finally
            {
                // This runs whether the loop returns or throws, so the enumeration is closed and
                // the COM object released in both cases.
                corRuntimeHost.CloseEnum(pEnum);
                Marshal.ReleaseComObject(corRuntimeHost);
            }
        }
    }
}
