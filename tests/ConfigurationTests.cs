using System;
using System.Configuration;
using System.IO;
using SubSonic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 1 and 2: settings of the calling assembly and the search for a project's configuration.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// Job 1: override files must name files; they are read in order and the first that
        /// declares an element wins.
        /// </summary>
        [Fact]
        public void OverridesAreReadInOrderAndTheFirstThatDeclaresWins()
        {
            string folder = Db.NewFolder();
            string first = Path.Combine(folder, "first.config");
            string second = Path.Combine(folder, "second.config");
            File.WriteAllText(first, "<configuration><appSettings><add key=\"k\" value=\"first\" /></appSettings></configuration>");
            File.WriteAllText(second, "<configuration><connectionStrings><add name=\"X\" connectionString=\"second\" /></connectionStrings><appSettings><add key=\"k\" value=\"second\" /></appSettings></configuration>");

            // An empty list is rejected; null is the only way to clear the overrides.
            Assert.Throws<ArgumentException>(() => ConfigurationProvider.CurrentInstance.ConfigFileOverrides = new string[0]);
            // A path that ends in a separator names a folder rather than a file, so it is
            // rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => ConfigurationProvider.CurrentInstance.ConfigFileOverrides = new string[] { folder + Path.DirectorySeparatorChar });
            // The missing file sits between the two real ones, and the second is still read after
            // it.
            ConfigurationProvider.CurrentInstance.ConfigFileOverrides = new string[] { first, Path.Combine(folder, "missing.config"), second };
            try
            {
                // Both files declare "k", so the earlier file in the list supplies the value.
                Assert.Equal("first", ConfigurationProvider.AppSettings["k"]);
                Assert.Equal("second", ConfigurationProvider.ConnectionStrings["X"].ConnectionString);
                // The application's config declares this section, yet it is not found here, so
                // overrides replace the default search.
                Assert.Throws<ConfigurationErrorsException>(() => ConfigurationProvider.GetSection<SubSonicSection>("SubSonicService"));
            }
            finally
            {
                // CurrentInstance is shared, so the overrides must be cleared for later tests.
                ConfigurationProvider.CurrentInstance.ConfigFileOverrides = null;
            }
        }

        /// <summary>
        /// Job 1: without overrides the assembly's own config comes first, else the application's.
        /// </summary>
        [Fact]
        public void WithoutOverridesTheAssemblyConfigComesBeforeTheApplicationConfig()
        {
            Assert.Equal("Backend", ConfigurationProvider.GetSection<SubSonicSection>("SubSonicService").DefaultProvider);
            Assert.Contains("Database=backend", ConfigurationProvider.ConnectionStrings["Backend"].ConnectionString);

            string assemblyConfig = ConfigurationProvider.CurrentInstance.AssemblyConfigurationFile;
            File.WriteAllText(assemblyConfig, "<configuration><connectionStrings><add name=\"Backend\" connectionString=\"own\" /></connectionStrings></configuration>");
            try
            {
                Assert.Equal("own", ConfigurationProvider.ConnectionStrings["Backend"].ConnectionString);
            }
            finally
            {
                File.Delete(assemblyConfig);
            }

            // An empty section name throws ArgumentNullException, not ArgumentException.
            Assert.Throws<ArgumentNullException>(() => ConfigurationProvider.GetSection<SubSonicSection>(""));
        }

        /// <summary>
        /// Job 2: the search stops at the first folder with config files, or at a project file.
        /// </summary>
        [Fact]
        public void FindProjectConfigFilesStopsAtConfigFilesOrAProjectFile()
        {
            string root = Db.NewFolder();
            string project = Path.Combine(root, "project");
            string folder = Path.Combine(project, "a");
            string input = Path.Combine(Path.Combine(folder, "b"), "input.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(input));
            // This file lies above the project file, so the search must stop before reaching it.
            File.WriteAllText(Path.Combine(root, "App.config"), "");
            File.WriteAllText(Path.Combine(project, "Project.csproj"), "");

            Assert.Throws<Exception>(() => ConfigurationProvider.FindProjectConfigFiles(input));

            // Folder "b" holds no config, so the search climbs to "a" and returns its files in
            // this order.
            string[] expected = new string[] { Path.Combine(folder, "Tests.config"), Path.Combine(folder, "Web.config"), Path.Combine(folder, "App.config") };
            foreach (string file in expected)
            {
                File.WriteAllText(file, "");
            }
            Assert.Equal(expected, ConfigurationProvider.FindProjectConfigFiles(input));
        }
    }
}
