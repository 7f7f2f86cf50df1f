using Microsoft.Data.Sqlite;

namespace AgentCore.Model.Map
{
    /// <summary>
    /// The local SQLite file beside the program that keeps the runtime's settings, and its schema.
    /// </summary>
    public static class DatabaseMap
    {
        public static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AgentCore.db");

        private const string Schema =
            "CREATE TABLE IF NOT EXISTS PluginSettings (ClientId TEXT, Name TEXT, Host TEXT, TokenIntegration TEXT, UrlBase TEXT, StartupWithWindows INTEGER, ProcessId INTEGER);" +
            "CREATE TABLE IF NOT EXISTS ConfigsLogger (ClientId TEXT, LogSize INTEGER, LogDays INTEGER, Level TEXT);" +
            "CREATE TABLE IF NOT EXISTS PluginsAdvancedSettings (ClientId TEXT, RunAsAdmin INTEGER, UnlockSession INTEGER);";

        /// <summary>
        /// Opens the file, creating it and its tables when missing.
        /// </summary>
        public static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=" + FilePath);
            connection.Open();
            using (var command = Command(connection, Schema))
                command.ExecuteNonQuery();
            return connection;
        }

        /// <summary>
        /// A command for the statement with its parameters, given as name and value pairs.
        /// </summary>
        public static SqliteCommand Command(SqliteConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var parameter in parameters)
                command.Parameters.AddWithValue(parameter.Name, parameter.Value ?? DBNull.Value);
            return command;
        }
    }
}
