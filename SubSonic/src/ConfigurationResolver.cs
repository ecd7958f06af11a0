/*
 * Reads connection strings, app settings and named sections for one assembly. Each lookup chooses
 * among explicit override files, a config file named after the assembly, and the domain's default
 * config. With overrides set, the files are opened in order and the first that declares the wanted
 * element ends the search. Otherwise the assembly-named file is tried, and the default config
 * fills in when that file lacks the element. FindProjectConfigFiles walks up from a path to locate
 * such files, and the generator host feeds its result into ConfigFileOverrides in the child
 * domain.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web.Configuration;
using System.Collections.Specialized;

namespace SubSonic
{
    public class ConfigurationResolver
    {
        /// <summary>
        /// Full path of the assembly-named config file under ApplicationBase, fixed at construction
        /// and also used as a file name by the upward search.
        /// </summary>
        private string _assemblyConfigFile = null;
        /// <summary>
        /// Null means no overrides. Once set, it holds at least one full path, in search priority
        /// order.
        /// </summary>
        private string[] _configFileOverrides = null;

        internal ConfigurationResolver(Assembly assembly)
        {
            _assemblyConfigFile = GetAssemblyConfigFileName(assembly);
        }

        public string AssemblyConfigurationFile
        {
            get
            {
                return _assemblyConfigFile;
            }
        }

        /// <summary>
        /// The domain's own config file, used only to choose between the web and desktop
        /// configuration managers.
        /// </summary>
        public string DefaultConfigurationFile
        {
            get
            {
                return AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            }
        }

        public string[] ConfigFileOverrides
        {
            get
            {
                return _configFileOverrides;
            }
            // Null clears the overrides; any other array is validated and converted to full paths,
            // replacing the previous list.
            set
            {
                if (value == null)
                {
                    _configFileOverrides = null;
                    return;
                }
                InitConfigFileOverrides(value);
            }
        }

        public bool HasOverrides
        {
            get
            {
                return _configFileOverrides != null;
            }
        }

        public bool IsRunningWebApp
        {
            get
            {
                // Lower-casing makes the match ignore case, so Web.config and WEB.CONFIG both
                // count as a web app.
                return string.Compare(Path.GetFileName(DefaultConfigurationFile).ToLower(), "web.config") == 0;
            }
        }

        public ConnectionStringSettingsCollection ConnectionStrings
        {
            get
            {
                ConnectionStringSettingsCollection connectionStrings = null;

                try
                {
                    Configuration config = null;

                    if (_configFileOverrides != null) // uses an input project configuration, presumably from a utility
                    {
                        foreach (string cfgFile in _configFileOverrides)
                        {
                            config = OpenMappedConfiguration(cfgFile);

                            if (config != null)
                            {
                                connectionStrings = config.ConnectionStrings.ConnectionStrings;

                                // A file that does not declare connectionStrings still yields a
                                // collection from inherited configuration; it is kept, but the
                                // loop moves on. Example: with overrides A and B where A lacks the
                                // element and B has it, B's collection is returned. If neither
                                // declares it, B's inherited collection is returned.
                                if (config.ConnectionStrings.ElementInformation.IsPresent)
                                    break;
                            }
                        }
                    }
                    else // default app.config / web.config or assembly-supplied config
                    {
                        if (_assemblyConfigFile != null) // search /bin for config of the assembly we're running under
                        {
                            config = OpenMappedConfiguration(_assemblyConfigFile);

                            if (config != null && config.ConnectionStrings.ElementInformation.IsPresent)
                                connectionStrings = config.ConnectionStrings.ConnectionStrings;
                        }

                        // Reached when there is no assembly config path, the file does not exist,
                        // or it lacks the element.
                        if (connectionStrings == null) // item not redirected, find the default config file
                        {
                            if (IsRunningWebApp)
                                connectionStrings = WebConfigurationManager.ConnectionStrings;
                            else
                                connectionStrings = ConfigurationManager.ConnectionStrings;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while opening or reading is rethrown with the original as the
                    // inner exception. The not-found check below sits outside the try, so it is
                    // not wrapped a second time.
                    throw new ConfigurationErrorsException("Configuration error.", ex);
                }

                // With overrides set, this is hit when none of the listed files exists.
                if (connectionStrings == null)
                {
                    throw new ConfigurationErrorsException("Connection strings not found.");
                }

                return connectionStrings;
            }
        }

        public NameValueCollection AppSettings
        {
            get
            {
                NameValueCollection appSettings = null;

                try
                {
                    Configuration config = null;

                    if (_configFileOverrides != null) // uses an input project configuration, presumably from a utility
                    {
                        foreach (string cfgFile in _configFileOverrides)
                        {
                            config = OpenMappedConfiguration(cfgFile);

                            if (config != null)
                            {
                                // Have to add each name-value pair, since cast from KeyValueConfigurationCollection is invalid.
                                appSettings = new NameValueCollection();
                                foreach (KeyValueConfigurationElement keyNode in config.AppSettings.Settings)
                                {
                                    appSettings.Add(keyNode.Key, keyNode.Value);  // AppSettings.Add()
                                }

                                // appSettings is rebuilt for each existing file, so when no file
                                // declares the element, the last existing file's settings are what
                                // remain.
                                if (config.AppSettings.ElementInformation.IsPresent)
                                    break;
                            }
                        }
                    }
                    else // default app.config / web.config or assembly-supplied config
                    {
                        if (_assemblyConfigFile != null) // search /bin for config of the assembly we're running under
                        {
                            config = OpenMappedConfiguration(_assemblyConfigFile);

                            if (config != null && config.AppSettings.ElementInformation.IsPresent)
                            {
                                // Have to add each name-value pair, since cast from KeyValueConfigurationCollection is invalid.
                                appSettings = new NameValueCollection();
                                foreach (KeyValueConfigurationElement keyNode in config.AppSettings.Settings)
                                {
                                    appSettings.Add(keyNode.Key, keyNode.Value);  // AppSettings.Add()
                                }
                            }
                        }

                        if (appSettings == null) // item not redirected, find the default config file
                        {
                            if (IsRunningWebApp)
                                appSettings = WebConfigurationManager.AppSettings;
                            else
                                appSettings = ConfigurationManager.AppSettings;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new ConfigurationErrorsException("Configuration error.", ex);
                }

                // Unlike ConnectionStrings, a missing result gives an empty collection rather than
                // an exception.
                if (appSettings == null)
                {
                    return new NameValueCollection();
                }

                return appSettings;
            }
        }

        public TSection GetSection<TSection>(string sectionName) where TSection : ConfigurationSection
        {
            // An empty name is also reported as ArgumentNullException, and because this check sits
            // before the try it is not wrapped.
            if (String.IsNullOrEmpty(sectionName))
            {
                throw new ArgumentNullException("sectionName");
            }

            TSection section = default(TSection);

            try
            {
                Configuration config = null;

                if (_configFileOverrides != null) // uses an input project configuration, presumably from a utility
                {
                    foreach (string cfgFile in _configFileOverrides)
                    {
                        config = OpenMappedConfiguration(cfgFile);

                        if (config != null)
                        {
                            // The cast throws when the section has another type, and that error is
                            // wrapped below. section is reassigned for every existing file, so if
                            // no file declares the section, the last file's result stands,
                            // possibly null.
                            section = (TSection)config.GetSection(sectionName);

                            if (section != null && section.ElementInformation.IsPresent)
                                break;
                        }
                    }
                }
                else // default app.config / web.config or assembly-supplied config
                {
                    if (_assemblyConfigFile != null) // search /bin for config of the assembly we're running under
                    {
                        config = OpenMappedConfiguration(_assemblyConfigFile);

                        if (config != null)
                        {
                            TSection tempSection = (TSection)config.GetSection(sectionName);

                            if (tempSection != null && tempSection.ElementInformation.IsPresent)
                                section = tempSection;
                        }
                    }

                    // The default managers are consulted only when the assembly file did not
                    // declare the section.
                    if (section == null) // item not redirected, find the default config file
                    {
                        if (IsRunningWebApp)
                            section = (TSection)WebConfigurationManager.GetSection(sectionName);
                        else
                            section = (TSection)ConfigurationManager.GetSection(sectionName);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new ConfigurationErrorsException("Configuration error.", ex);
            }
            if (section == null)
            {
                // Thrown outside the try, so it reaches the caller unwrapped.
                throw new ConfigurationErrorsException(String.Format("Section '{0}' not found.", sectionName));
            }

            return section;
        }

        /// <summary>
        /// Walks up from the directory of path toward the root, collecting config files from the
        /// first folder that has any. The walk stops early at a folder holding a project or
        /// solution file. Example: path C:\Work\Proj\Sub\file.x with no configs in Sub and Sub
        /// holding no project or solution file moves the search to C:\Work\Proj\; if a config is
        /// found there, the walk stops.
        /// </summary>
        public string[] FindProjectConfigFiles(string path)
        {
            List<string> configFiles = new List<string>();
            string configFile = null;
            string[] projFiles = null;

            // A bare file name gives an empty directory, meaning the working directory; a path
            // ending in a separator gives that folder itself.
            string currentDir = Path.GetDirectoryName(path);

            if (currentDir != String.Empty)
            {
                if (!currentDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    currentDir = String.Format("{0}{1}", currentDir, Path.DirectorySeparatorChar);
            }

            while (true)
            {
                if (_assemblyConfigFile != null)
                {
                    configFile = String.Format("{0}{1}", currentDir, Path.GetFileName(_assemblyConfigFile));

                    if (File.Exists(configFile))
                        configFiles.Add(configFile);
                }

                configFile = String.Format("{0}{1}", currentDir, "Web.config");

                if (File.Exists(configFile))
                    configFiles.Add(configFile);

                configFile = String.Format("{0}{1}", currentDir, "App.config");

                if (File.Exists(configFile))
                    configFiles.Add(configFile);


                // All three names are tested in a folder before stopping, so one folder can supply
                // up to three files, in the order tested.
                if (configFiles.Count > 0) // files were found
                    break;


                // A folder holding a project or solution file ends the search, so config files
                // above the project are never used.
                // An empty directory is the working directory, which Directory.GetFiles names ".".
                string searchDir = (currentDir == String.Empty) ? "." : currentDir;
                projFiles = Directory.GetFiles(searchDir, "*.*proj", SearchOption.TopDirectoryOnly);
                if (projFiles.Length > 0) // project file found, search is over here
                    break;


                projFiles = Directory.GetFiles(searchDir, "*.sln", SearchOption.TopDirectoryOnly);
                if (projFiles.Length > 0)
                    break;


                // Keep searching the directory tree until the disk root is hit, or no further subfolders exist.
                if (currentDir == String.Empty || currentDir == Path.GetPathRoot(path))
                    break;

                // The trailing separator is dropped first so that LastIndexOf finds the parent's
                // separator. Example: C:\Work\Proj\ becomes C:\Work\Proj and then C:\Work\. A
                // relative sub\ becomes sub, finds no separator, and turns into empty, which ends
                // the walk after the working directory.
                currentDir = currentDir.Remove(currentDir.Length - 1);
                currentDir = currentDir.Substring(0, currentDir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            }

            if (configFiles.Count == 0)
            {
                // A plain Exception, not a configuration exception, so callers catching
                // ConfigurationErrorsException will not see it.
                throw new Exception(String.Format("No project configuration found from '{0}'.", path));
            }

            return configFiles.ToArray();
        }

        protected Configuration OpenMappedConfiguration(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // The file is opened as an exe configuration with no user level. HasFile is false when
            // it does not exist, and the null result tells callers to skip it.
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();

            fileMap.ExeConfigFilename = fileName;

            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

            if (!config.HasFile) return null;

            return config;
        }

        protected string GetAssemblyConfigFileName(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // CodeBase is a file URI. For .../bin/My.Lib.dll this gives My.Lib.config, not
            // My.Lib.dll.config. Having no directory part, it is rooted at ApplicationBase.
            string assemblyConfigFile = String.Format("{0}.config", Path.GetFileNameWithoutExtension(assembly.CodeBase));

            return GetFullPath(assemblyConfigFile);
        }

        protected void InitConfigFileOverrides(string[] fileNames)
        {
            if (fileNames == null)
            {
                throw new ArgumentNullException("fileNames");
            }

            // An empty array is rejected, so HasOverrides being true implies at least one entry.
            if (fileNames.Length == 0)
            {
                throw new ArgumentException("Array empty.", "fileNames");
            }

            _configFileOverrides = new string[fileNames.Length];

            for (int i = 0; i < fileNames.Length; i++)
            {
                // An entry ending in a separator names no file and is rejected; bare names are
                // placed under ApplicationBase.
                if (String.IsNullOrEmpty(Path.GetFileName(fileNames[i])))
                {
                    throw new ArgumentOutOfRangeException("fileNames");
                }

                _configFileOverrides[i] = GetFullPath(fileNames[i]);
            }
        }

        /// <summary>
        /// Combines the specified file name with the current application base directory if the
        /// specified file name does not contain a directory name.
        /// </summary>
        /// <param name="fileName">A file name.</param>
        /// <returns>A file name with a full path.</returns>
        protected string GetFullPath(string fileName)
        {
            // Only a name with no directory part is rebased. Example: App.config with base C:\Tool
            // becomes C:\Tool\App.config, while cfg\App.config is returned unchanged and stays
            // relative.
            if (String.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
            {
                string baseDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir = baseDir + Path.DirectorySeparatorChar;

                // Resolve full path to the specified file name by combining it with the current application base directory

                return String.Format("{0}{1}", baseDir, fileName);
            }

            return fileName;
        }
    }
}
