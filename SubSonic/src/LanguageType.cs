namespace SubSonic
{
    /// <summary>
    /// The language of the generated code; the names are those of the CodeDomProvider.
    /// </summary>
    public enum LanguageType
    {
        /// <summary>C#.</summary>
        CSharp,
        /// <summary>Visual Basic.</summary>
        VB
    }
}
