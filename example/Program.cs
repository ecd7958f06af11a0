using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using Solution.DataAccess.DataModel;
using SubSonic;

namespace Example
{
    /// <summary>
    /// Calls P_Branch_GetMaxBranchDeptCode in a shared transaction and, given an input file and a
    /// language, lists the project's tables and views and prints the generated code units.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: Example.exe depth parentId [inputFile CSharp|VB]
        /// </summary>
        /// <param name="args">The command line.</param>
        public static void Main(string[] args)
        {
            using (TransactionScope ts = new TransactionScope())
            {
                object value = SPs.P_Branch_GetMaxBranchDeptCode(int.Parse(args[0]), int.Parse(args[1])).ExecuteScalar();
                Console.WriteLine(String.Format("Max DeptCode: {0}", value));
                ts.VoteCommit();
            }

            if (args.Length < 4)
            {
                return;
            }

            string inputFile = Path.GetFullPath(args[2]);
            LanguageType languageType = (LanguageType)Enum.Parse(typeof(LanguageType), args[3]);
            CompileUnitGeneratorHost host = new CompileUnitGeneratorHost();
            Console.WriteLine(String.Format("Tables: {0}", String.Join(", ", host.GetTables(inputFile))));
            Console.WriteLine(String.Format("Views: {0}", String.Join(", ", host.GetViews(inputFile))));

            CodeDomProvider codeProvider = CodeDomProvider.CreateProvider(languageType.ToString());
            foreach (KeyValuePair<string, CodeCompileUnit> unit in host.GenerateMultipleUnits(languageType, inputFile))
            {
                Console.WriteLine(String.Format("// {0}", unit.Key));
                codeProvider.GenerateCodeFromCompileUnit(unit.Value, Console.Out, new CodeGeneratorOptions());
            }
        }
    }
}
