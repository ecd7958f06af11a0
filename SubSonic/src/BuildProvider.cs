using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using SubSonic.Utilities;

namespace SubSonic
{
    /// <summary>
    /// Generates code units for the tables, views and stored procedures of the default provider's
    /// database from the templates of a language.
    /// </summary>
    public class BuildProvider
    {
        private static Dictionary<string, DbType> _dbTypes = new Dictionary<string, DbType>(StringComparer.OrdinalIgnoreCase)
        {
            { "bit", DbType.Boolean }, { "tinyint", DbType.SByte }, { "smallint", DbType.Int16 },
            { "mediumint", DbType.Int32 }, { "int", DbType.Int32 }, { "bigint", DbType.Int64 },
            { "decimal", DbType.Decimal }, { "float", DbType.Single }, { "double", DbType.Double },
            { "date", DbType.DateTime }, { "datetime", DbType.DateTime }, { "timestamp", DbType.DateTime },
            { "time", DbType.Time }, { "binary", DbType.Binary }, { "varbinary", DbType.Binary },
            { "tinyblob", DbType.Binary }, { "blob", DbType.Binary }, { "mediumblob", DbType.Binary }, { "longblob", DbType.Binary }
        };

        private static Dictionary<DbType, Type> _types = new Dictionary<DbType, Type>()
        {
            { DbType.Boolean, typeof(bool) }, { DbType.SByte, typeof(sbyte) }, { DbType.Int16, typeof(short) },
            { DbType.Int32, typeof(int) }, { DbType.Int64, typeof(long) }, { DbType.Decimal, typeof(decimal) },
            { DbType.Single, typeof(float) }, { DbType.Double, typeof(double) }, { DbType.DateTime, typeof(DateTime) },
            { DbType.Time, typeof(TimeSpan) }, { DbType.Binary, typeof(byte[]) }, { DbType.String, typeof(string) }
        };

        private Dictionary<string, string> _templates = new Dictionary<string, string>();

        /// <summary>
        /// Builds one unit per table and per view, keyed by its name, and the StoredProcedures unit.
        /// </summary>
        /// <param name="languageType">The language of the code.</param>
        /// <param name="tables">The tables; "*" stands for all.</param>
        /// <param name="views">The views; "*" stands for all.</param>
        /// <param name="useSPs">Whether the stored procedures unit is built; null for the provider's setting.</param>
        /// <returns>The units, keyed by table, view or "StoredProcedures".</returns>
        public IDictionary<string, CodeCompileUnit> BuildMultipleUnits(LanguageType languageType, string[] tables, string[] views, bool? useSPs)
        {
            DataProvider provider = DataService.GetInstance(null);
            CodeDomProvider codeProvider = CodeDomProvider.CreateProvider(languageType.ToString());
            Dictionary<string, CodeCompileUnit> units = new Dictionary<string, CodeCompileUnit>();
            List<string> names = new List<string>(Array.IndexOf(tables, "*") >= 0 ? DataService.GetTables() : tables);
            names.AddRange(Array.IndexOf(views, "*") >= 0 ? DataService.GetViews() : views);

            foreach (string name in names)
            {
                StringBuilder properties = new StringBuilder();
                foreach (string[] column in provider.GetColumns(name))
                {
                    properties.Append(FillTemplate(languageType, "Property", "$Name$", column[0], "$Type$", GetTypeName(codeProvider, column[1])));
                }
                units[name] = new CodeSnippetCompileUnit(FillTemplate(languageType, "Class", "$Namespace$", provider.GeneratedNamespace, "$Name$", name, "$Members$", properties.ToString()));
            }

            if (useSPs ?? provider.UseSPs)
            {
                StringBuilder methods = new StringBuilder();
                foreach (string procedure in provider.GetProcedureNames())
                {
                    List<string> parameters = new List<string>();
                    StringBuilder addParameters = new StringBuilder();
                    foreach (string[] parameter in provider.GetParameters(procedure))
                    {
                        parameters.Add(FillTemplate(languageType, "Parameter", "$Name$", parameter[0], "$Type$", GetTypeName(codeProvider, parameter[1])));
                        addParameters.Append(FillTemplate(languageType, "AddParameter", "$Name$", parameter[0], "$DbType$", GetDbType(parameter[1]).ToString()));
                    }
                    methods.Append(FillTemplate(languageType, "SP", "$Name$", procedure, "$Parameters$", String.Join(", ", parameters.ToArray()), "$Members$", addParameters.ToString()));
                }
                units["StoredProcedures"] = new CodeSnippetCompileUnit(FillTemplate(languageType, "SPs", "$Namespace$", provider.GeneratedNamespace, "$Members$", methods.ToString()));
            }

            return units;
        }

        /// <summary>
        /// Builds one unit holding the code of the units of the tables listed in an input file, of
        /// all views and, by the provider's setting, of the stored procedures.
        /// </summary>
        /// <param name="languageType">The language of the code.</param>
        /// <param name="code">The input file's text, a table a line.</param>
        /// <returns>The unit.</returns>
        public CodeCompileUnit BuildSingleUnit(LanguageType languageType, string code)
        {
            string[] tables = code.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder text = new StringBuilder();
            foreach (CodeSnippetCompileUnit unit in BuildMultipleUnits(languageType, tables, new string[] { "*" }, null).Values)
            {
                text.Append(unit.Value);
            }

            return new CodeSnippetCompileUnit(text.ToString());
        }

        private static DbType GetDbType(string dataType)
        {
            DbType dbType;
            return _dbTypes.TryGetValue(dataType, out dbType) ? dbType : DbType.String;
        }

        private static string GetTypeName(CodeDomProvider codeProvider, string dataType)
        {
            return codeProvider.GetTypeOutput(new CodeTypeReference(_types[GetDbType(dataType)]));
        }

        /// <summary>
        /// Reads a template once, from the template directory when it holds a file of that name,
        /// else the built-in one, and replaces each placeholder of the pairs in order by its value.
        /// </summary>
        private string FillTemplate(LanguageType languageType, string template, params string[] placeholderValues)
        {
            string fileName = String.Format("{0}_{1}.txt", languageType, template);
            string text;
            if (!_templates.TryGetValue(fileName, out text))
            {
                if (!String.IsNullOrEmpty(SubSonicConfig.TemplateDirectory) && File.Exists(Path.Combine(SubSonicConfig.TemplateDirectory, fileName)))
                {
                    text = Utility.GetFileText(Path.Combine(SubSonicConfig.TemplateDirectory, fileName));
                }
                else
                {
                    using (StreamReader reader = new StreamReader(typeof(BuildProvider).Assembly.GetManifestResourceStream(fileName)))
                    {
                        text = reader.ReadToEnd();
                    }
                }
                _templates[fileName] = text;
            }

            for (int i = 0; i < placeholderValues.Length; i += 2)
            {
                text = text.Replace(placeholderValues[i], placeholderValues[i + 1]);
            }

            return text;
        }
    }
}
