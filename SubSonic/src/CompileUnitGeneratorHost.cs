/*
 * Generates CodeDOM compile units and lists tables and views, running each request inside a new
 * application domain that is set up from the project configuration nearest the given path. Every
 * public method of the outer class calls CreateGenerator. That method searches for config files,
 * creates a domain whose base directory is this assembly's folder and whose config file is the
 * first one found, and builds the nested generator there as a remote object. The method then
 * forwards its arguments to that object and unloads the domain in a finally block. The nested
 * generator's constructor installs the config files as overrides, loads providers and turns a
 * relative template directory into an absolute one, all before any generation call.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using SubSonic.Utilities;
using System.IO;
using System.Runtime.Remoting.Lifetime;

namespace SubSonic
{
    public class CompileUnitGeneratorHost : ICompileUnitGenerator
    {
        /// <summary>
        /// Type instantiated inside each new domain; CreateInstanceAndUnwrap locates it there by
        /// its assembly's full name and its full type name.
        /// </summary>
        private static Type _generatorType = typeof(CompileUnitGenerator);

        /// <summary>
        /// Deriving from MarshalByRefObject gives the host a proxy, so these methods execute inside
        /// the child domain and read that domain's configuration.
        /// </summary>
        private class CompileUnitGenerator : MarshalByRefObject, ICompileUnitGenerator
        {
            /// <summary>
            /// Runs in the child domain. Overrides are assigned before providers load and before
            /// TemplateDirectory is read. After assignment, ConfigFileOverrides[0] holds the first
            /// file the search found, already as a full path.
            /// </summary>
            public CompileUnitGenerator(string[] configFiles)
            {
                ConfigurationProvider.CurrentInstance.ConfigFileOverrides = configFiles;
                DataService.LoadProviders();

                if (!string.IsNullOrEmpty(SubSonicConfig.TemplateDirectory))
                {
                    // Only "." and values starting with ".\" are rebased onto the first config
                    // file's folder. Example: first config C:\Proj\App.config with
                    // TemplateDirectory .\Templates gives C:\Proj\Templates, and "." alone gives
                    // C:\Proj\. Forms such as ..\Templates are left as they are.
                    if (SubSonicConfig.TemplateDirectory == "." || SubSonicConfig.TemplateDirectory.StartsWith(".\\"))
                    {
                        // Relative template directory...make it the directory of the first config file

                        string baseDir = Path.GetDirectoryName(ConfigurationProvider.CurrentInstance.ConfigFileOverrides[0]);
                        // GetDirectoryName returns no trailing separator, so one is added before
                        // the relative part is appended.
                        if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            baseDir = baseDir + Path.DirectorySeparatorChar;

                        if (SubSonicConfig.TemplateDirectory == ".")
                            SubSonicConfig.TemplateDirectory = baseDir;
                        else
                            SubSonicConfig.TemplateDirectory = baseDir + SubSonicConfig.TemplateDirectory.Substring(2);
                    }
                }
            }

            public CodeCompileUnit GenerateSingleUnit(LanguageType languageType, string inputFile)
            {
                BuildProvider provider = new BuildProvider();
                string code = Utility.GetFileText(inputFile);
                return provider.BuildSingleUnit(languageType, code);
            }

            /// <summary>
            /// path is not read here; the configuration it selected was already applied when the
            /// domain was created.
            /// </summary>
            public IDictionary<string, CodeCompileUnit> GenerateMultipleUnits(LanguageType languageType, string path, string[] tables, string[] views, bool? useSPs)
            {
                BuildProvider provider = new BuildProvider();
                return provider.BuildMultipleUnits(languageType, tables, views, useSPs);
            }

            public IDictionary<string, CodeCompileUnit> GenerateMultipleUnits(LanguageType languageType, string inputFile)
            {
                string code = Utility.GetFileText(inputFile);
                // One table entry per line, CRLF or LF separated; blank lines are dropped.
                string[] tableInfos = code.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Each non-blank line of the input file becomes a tables entry. views gets the
                // single entry "*", useSPs is null, and the file's directory is passed as path.
                return GenerateMultipleUnits(languageType, Path.GetDirectoryName(inputFile), tableInfos, new string[] { "*" }, null);
            }

            public string[] GetTables(string path)
            {
                return DataService.GetTables();
            }

            public string[] GetViews(string path)
            {
                return DataService.GetViews();
            }
        }

        /// <summary>
        /// The return value is taken before the finally block runs, and the unload in finally
        /// discards the domain even when generation throws.
        /// </summary>
        public CodeCompileUnit GenerateSingleUnit(LanguageType languageType, string inputFile)
        {
            AppDomain domain;
            ICompileUnitGenerator generator = CreateGenerator(inputFile, out domain);
            try
            {
                return generator.GenerateSingleUnit(languageType, inputFile);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// The config search starts from the input file's directory.
        /// </summary>
        public IDictionary<string, CodeCompileUnit> GenerateMultipleUnits(LanguageType languageType, string inputFile)
        {
            AppDomain domain;
            ICompileUnitGenerator generator = CreateGenerator(inputFile, out domain);
            try
            {
                return generator.GenerateMultipleUnits(languageType, inputFile);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// path goes through Path.GetDirectoryName before the search, so a folder path without a
        /// trailing separator starts the search at its parent; path is then forwarded unchanged.
        /// </summary>
        public IDictionary<string, CodeCompileUnit> GenerateMultipleUnits(LanguageType languageType, string path, string[] tables, string[] views, bool? useSPs)
        {
            AppDomain domain;
            ICompileUnitGenerator generator = CreateGenerator(path, out domain);
            try
            {
                return generator.GenerateMultipleUnits(languageType, path, tables, views, useSPs);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public string[] GetTables(string path)
        {
            AppDomain domain;
            ICompileUnitGenerator generator = CreateGenerator(path, out domain);
            try
            {
                return generator.GetTables(path);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public string[] GetViews(string path)
        {
            AppDomain domain;
            ICompileUnitGenerator generator = CreateGenerator(path, out domain);
            try
            {
                return generator.GetViews(path);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so the Assembly.GetCallingAssembly
        /// lookup inside FindProjectConfigFiles resolves to this method's assembly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ICompileUnitGenerator CreateGenerator(string path, out AppDomain domain)
        {
            AppDomainSetup ads = new AppDomainSetup();
            // Throws before any domain is created when no config file is found. Index 0 comes from
            // the nearest folder that had any, checked in the order assembly-named config,
            // Web.config, App.config.
            string[] configFiles = ConfigurationProvider.FindProjectConfigFiles(path);

            // Point domain to a directory containing subsonic assemblies depended on
            ads.ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Point domain to a project config file
            ads.ConfigurationFile = configFiles[0];

            // A new GUID name keeps each domain distinct; the caller unloads it after its one call.
            domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, ads);

            // configFiles is wrapped in its own object[] so that it binds as the constructor's
            // single string[] argument. Passed directly, array covariance would let it act as the
            // argument list, one string per parameter. The binding flags select the public
            // instance constructor of the private nested type.
            return domain.CreateInstanceAndUnwrap(
                _generatorType.Assembly.FullName,
                _generatorType.FullName,
                false,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance,
                null,
                new object[] { configFiles },
                null,
                null,
                null) as ICompileUnitGenerator;
        }
    }
}
