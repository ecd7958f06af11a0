using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using SubSonic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 5 to 9: the generator host on a project folder that holds the configuration and an
    /// input file.
    /// </summary>
    public class GeneratorTests
    {
        private CompileUnitGeneratorHost _host = new CompileUnitGeneratorHost();

        /// <summary>
        /// Job 5: tables and views come from the database named in the project's configuration,
        /// and no call leaves its domain or connections behind.
        /// </summary>
        [Fact]
        public void GetTablesAndGetViewsListTheProjectDatabase()
        {
            Db.Execute("CREATE OR REPLACE VIEW V_Branch AS SELECT b.Id, b.DeptCode FROM Branch b");
            string input = NewProject("");
            string connections = "SELECT COUNT(*) FROM information_schema.PROCESSLIST WHERE USER = @p0";
            object before = Db.Execute(connections, "backend");

            Assert.Contains("Branch", _host.GetTables(input));
            Assert.DoesNotContain("V_Branch", _host.GetTables(input));
            Assert.Contains("V_Branch", _host.GetViews(input));
            // Each call's domain is unloaded, and its pooled connections close with it.
            Assert.Equal(before, Db.Execute(connections, "backend"));
        }

        /// <summary>
        /// Job 6: one unit per listed table of an LF input file, per view, and the stored
        /// procedures; the C# compiles against SubSonic.dll.
        /// </summary>
        [Fact]
        public void GenerateMultipleUnitsFromAnInputFile()
        {
            string input = NewProject("");
            IDictionary<string, CodeCompileUnit> units = _host.GenerateMultipleUnits(LanguageType.CSharp, input);

            List<string> expected = new List<string>(new string[] { "Branch", "StoredProcedures" });
            expected.AddRange(_host.GetViews(input));
            Assert.Equal(expected.OrderBy(k => k), units.Keys.OrderBy(k => k));
            Assert.Contains("public int Depth { get; set; }", Text(units["Branch"]));

            CompilerParameters parameters = new CompilerParameters(new string[] { "System.dll", "System.Data.dll", typeof(DataService).Assembly.Location });
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromDom(parameters, units.Values.ToArray());
            Assert.Empty(results.Errors);
        }

        /// <summary>
        /// Job 7: "*" stands for all tables, and useSPs true adds the stored procedures.
        /// </summary>
        [Fact]
        public void GenerateMultipleUnitsForGivenTablesAndViews()
        {
            string input = NewProject("");
            IDictionary<string, CodeCompileUnit> units = _host.GenerateMultipleUnits(LanguageType.CSharp, input, new string[] { "*" }, new string[0], true);

            List<string> expected = new List<string>(_host.GetTables(input));
            expected.Add("StoredProcedures");
            Assert.Equal(expected.OrderBy(k => k), units.Keys.OrderBy(k => k));
            Assert.Contains("sp.Command.AddParameter(\"Depth\",Depth,System.Data.DbType.Int32);", Text(units["StoredProcedures"]));
        }

        /// <summary>
        /// Job 8: one VB unit holding the tables of the input file, the views and the procedures.
        /// </summary>
        [Fact]
        public void GenerateSingleUnitHoldsAllTheCode()
        {
            string text = Text(_host.GenerateSingleUnit(LanguageType.VB, NewProject("")));

            Assert.Contains("Public Property Depth As Integer", text);
            Assert.Contains("Public Class SPs", text);
        }

        /// <summary>
        /// Job 9: a template in the project's template directory replaces the built-in one.
        /// </summary>
        [Fact]
        public void TemplateDirectoryTemplatesReplaceTheBuiltInOnes()
        {
            string input = NewProject(".");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(input), "CSharp_Property.txt"), "        public $Type$ Custom$Name$;\n");
            IDictionary<string, CodeCompileUnit> units = _host.GenerateMultipleUnits(LanguageType.CSharp, input, new string[] { "Branch" }, new string[0], false);

            Assert.Equal(new string[] { "Branch" }, units.Keys);
            Assert.Contains("public int CustomDepth;", Text(units["Branch"]));
        }

        private static string NewProject(string templateDirectory)
        {
            string folder = Db.NewFolder();
            string config = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            File.WriteAllText(Path.Combine(folder, "App.config"), config.Replace("templateDirectory=\"\"", String.Format("templateDirectory=\"{0}\"", templateDirectory)));
            File.WriteAllText(Path.Combine(folder, "Tables.txt"), "Branch\n");
            return Path.Combine(folder, "Tables.txt");
        }

        private static string Text(CodeCompileUnit unit)
        {
            return ((CodeSnippetCompileUnit)unit).Value;
        }
    }
}
