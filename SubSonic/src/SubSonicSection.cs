using System.Configuration;

namespace SubSonic
{
    /// <summary>
    /// The SubSonicService configuration section: the default provider, the template directory
    /// and the configured data providers.
    /// </summary>
    public class SubSonicSection : ConfigurationSection
    {
        /// <summary>
        /// The name of the provider used when no provider name is given.
        /// </summary>
        [ConfigurationProperty("defaultProvider")]
        public string DefaultProvider
        {
            get
            {
                return (string)base["defaultProvider"];
            }
        }

        /// <summary>
        /// The directory whose template files replace the built-in ones of the same name.
        /// </summary>
        [ConfigurationProperty("templateDirectory")]
        public string TemplateDirectory
        {
            get
            {
                return (string)base["templateDirectory"];
            }
        }

        /// <summary>
        /// The configured data providers.
        /// </summary>
        [ConfigurationProperty("providers")]
        public ProviderSettingsCollection Providers
        {
            get
            {
                return (ProviderSettingsCollection)base["providers"];
            }
        }
    }
}
