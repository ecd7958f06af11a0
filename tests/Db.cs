using System;
using System.Configuration;
using System.IO;
using MySqlConnector;

namespace Tests
{
    /// <summary>
    /// Test set-up on the backend database and in temporary folders.
    /// </summary>
    internal static class Db
    {
        /// <summary>
        /// Runs one SQL statement with its values as the parameters @p0, @p1, ... and returns the
        /// first value it selects.
        /// </summary>
        internal static object Execute(string sql, params object[] values)
        {
            using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["Backend"].ConnectionString))
            {
                connection.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        cmd.Parameters.AddWithValue(String.Format("@p{0}", i), values[i]);
                    }
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Creates a new empty temporary folder.
        /// </summary>
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
