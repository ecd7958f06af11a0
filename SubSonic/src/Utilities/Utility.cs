using System.IO;

namespace SubSonic.Utilities
{
    /// <summary>
    /// Helpers shared by the generator.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Reads a file's whole text.
        /// </summary>
        /// <param name="path">The file's path.</param>
        /// <returns>The text of the file.</returns>
        public static string GetFileText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
