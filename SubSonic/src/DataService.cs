using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

namespace SubSonic
{
    /// <summary>
    /// Loads the data providers configured in the SubSonicService section and hands them out.
    /// </summary>
    public static class DataService
    {
        private static Dictionary<string, DataProvider> _providers;
        private static string _defaultProviderName;

        /// <summary>
        /// Reads the SubSonicService section, sets the template directory and creates and
        /// initializes each configured provider.
        /// </summary>
        public static void LoadProviders()
        {
            SubSonicSection section = ConfigurationProvider.GetSection<SubSonicSection>("SubSonicService");
            Dictionary<string, DataProvider> providers = new Dictionary<string, DataProvider>(StringComparer.OrdinalIgnoreCase);

            SubSonicConfig.TemplateDirectory = section.TemplateDirectory;
            foreach (ProviderSettings settings in section.Providers)
            {
                DataProvider provider = (DataProvider)Activator.CreateInstance(Type.GetType(settings.Type, true));
                provider.Initialize(settings.Name, new NameValueCollection(settings.Parameters));
                providers.Add(settings.Name, provider);
            }

            _defaultProviderName = section.DefaultProvider;
            _providers = providers;
        }

        /// <summary>
        /// Gets a provider, loading the providers on first use.
        /// </summary>
        /// <param name="providerName">The provider's name; null or empty for the default one.</param>
        /// <returns>The provider.</returns>
        public static DataProvider GetInstance(string providerName)
        {
            if (_providers == null)
            {
                LoadProviders();
            }

            return _providers[String.IsNullOrEmpty(providerName) ? _defaultProviderName : providerName];
        }

        /// <summary>
        /// Gets the names of the base tables of the default provider's database.
        /// </summary>
        /// <returns>The table names.</returns>
        public static string[] GetTables()
        {
            return GetInstance(null).GetTableNames("BASE TABLE");
        }

        /// <summary>
        /// Gets the names of the views of the default provider's database.
        /// </summary>
        /// <returns>The view names.</returns>
        public static string[] GetViews()
        {
            return GetInstance(null).GetTableNames("VIEW");
        }
    }
}
