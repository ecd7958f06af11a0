/*
 * Keeps one ConfigurationResolver per assembly, keyed by assembly full name, and sends each lookup
 * to the resolver of the assembly whose code called the member. Every public member is marked
 * NoInlining because Assembly.GetCallingAssembly reports the caller of the method it runs in; an
 * inlined getter would report its caller's caller instead. State set on a resolver, such as config
 * overrides, stays for later calls from that assembly in the same domain.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.Specialized;

namespace SubSonic
{
    /// <summary>
    /// Thread safe, and not dependent on web.config as "ConnectionString" context is changed and the provider model is not used or locked in.
    /// </summary>
    public static class ConfigurationProvider
    {
        /// <summary>
        /// Entries are added lazily and never removed, so a resolver and any overrides set on it
        /// live as long as the domain. The key is Assembly.FullName, so loads that share an
        /// identity share a resolver.
        /// </summary>
        private static ConcurrentDictionary<string, ConfigurationResolver> _resolvers = new ConcurrentDictionary<string, ConfigurationResolver>();

        private static ConfigurationResolver GetResolver(Assembly assembly)
        {
            // Double-checked lock on creation, so each resolver is made once; the concurrent
            // dictionary keeps the reads outside the lock safe.
            if (!_resolvers.ContainsKey(assembly.FullName))
            {
                lock (typeof(ConfigurationResolver))
                {
                    if (!_resolvers.ContainsKey(assembly.FullName))
                    {
                        _resolvers.TryAdd(assembly.FullName, new ConfigurationResolver(assembly));
                    }
                }
            }

            // Every path above leaves the key present, so this indexer does not miss.
            return _resolvers[assembly.FullName];
        }

        /// <summary>
        /// Returns the caller's resolver itself, so setting ConfigFileOverrides through it changes
        /// what every later lookup from that assembly reads.
        /// </summary>
        public static ConfigurationResolver CurrentInstance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return GetResolver(Assembly.GetCallingAssembly());
            }
        }

        public static ConnectionStringSettingsCollection ConnectionStrings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return GetResolver(Assembly.GetCallingAssembly()).ConnectionStrings;
            }
        }

        public static NameValueCollection AppSettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return GetResolver(Assembly.GetCallingAssembly()).AppSettings;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TSection GetSection<TSection>(string sectionName) where TSection : ConfigurationSection
        {
            return GetResolver(Assembly.GetCallingAssembly()).GetSection<TSection>(sectionName);
        }

        /// <summary>
        /// The calling assembly also decides which assembly-named config file the upward search
        /// looks for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string[] FindProjectConfigFiles(string path)
        {
            return GetResolver(Assembly.GetCallingAssembly()).FindProjectConfigFiles(path);
        }
    }
}
