namespace SubSonic
{
    /// <summary>
    /// Settings read from the SubSonicService section when the providers are loaded.
    /// </summary>
    public static class SubSonicConfig
    {
        private static string _templateDirectory;

        /// <summary>
        /// The directory whose template files replace the built-in ones of the same name.
        /// </summary>
        public static string TemplateDirectory
        {
            get
            {
                return _templateDirectory;
            }
            set
            {
                _templateDirectory = value;
            }
        }
    }
}
