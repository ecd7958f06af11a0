/*
 * Operations shared by the host and the generator it creates in each child domain; the host
 * forwards every call through this interface to the proxy, with the same arguments.
 */
using System.CodeDom;
using System.Collections.Generic;

namespace SubSonic
{
    public interface ICompileUnitGenerator
    {
        CodeCompileUnit GenerateSingleUnit(LanguageType languageType, string inputFile);
        IDictionary<string, CodeCompileUnit> GenerateMultipleUnits(LanguageType languageType, string inputFile);
        IDictionary<string, CodeCompileUnit> GenerateMultipleUnits(LanguageType languageType, string path, string[] tables, string[] views, bool? useSPs);
        string[] GetTables(string path);
        string[] GetViews(string path);
    }

}
