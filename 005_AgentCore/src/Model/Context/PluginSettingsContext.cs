/*
 * Keeps the runtime's settings in the PluginSettings table of the local SQLite store. Each call
 * goes through DatabaseMap, which opens the file and creates the tables when they are missing.
 * Upsert deletes every row before inserting the DTO's values. Get reads the first row back, and
 * App.OnStartup copies it into Config.
 */
using AgentCore.Model.Map;

namespace AgentCore.Model.Context
{
    /// <summary>
    /// The runtime's settings: one record, replaced by each Upsert.
    /// </summary>
    public static class PluginSettingsContext
    {
        public static void Upsert(PluginSettingsDto plugin)
        {
            // The delete and the insert run as one command text, in that order, so the insert
            // replaces whatever rows came before. DatabaseMap.Command stores null strings as NULL.
            using (var connection = DatabaseMap.Open())
            using (var command = DatabaseMap.Command(connection,
                "DELETE FROM PluginSettings;" +
                "INSERT INTO PluginSettings (ClientId, Name, Host, TokenIntegration, UrlBase, StartupWithWindows, ProcessId) " +
                "VALUES (@clientId, @name, @host, @token, @urlBase, @startup, @processId);",
                ("@clientId", plugin.ClientId), ("@name", plugin.Name), ("@host", plugin.Host), ("@token", plugin.TokenIntegration),
                ("@urlBase", plugin.UrlBase), ("@startup", plugin.StartupWithWindows), ("@processId", plugin.ProcessId)))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// The stored settings, or null when nothing is stored.
        /// </summary>
        public static PluginSettingsDto Get()
        {
            using (var connection = DatabaseMap.Open())
            using (var command = DatabaseMap.Command(connection,
                "SELECT ClientId, Name, Host, TokenIntegration, UrlBase, StartupWithWindows, ProcessId FROM PluginSettings;"))
            using (var reader = command.ExecuteReader())
            {
                // An empty table, as on a first start, gives null, and callers must check for it
                // before using the result.
                if (!reader.Read())
                    return null;
                // Text columns that hold NULL come back as null strings, while the two integer
                // columns are read directly.
                return new PluginSettingsDto
                {
                    ClientId = reader.IsDBNull(0) ? null : reader.GetString(0),
                    Name = reader.IsDBNull(1) ? null : reader.GetString(1),
                    Host = reader.IsDBNull(2) ? null : reader.GetString(2),
                    TokenIntegration = reader.IsDBNull(3) ? null : reader.GetString(3),
                    UrlBase = reader.IsDBNull(4) ? null : reader.GetString(4),
                    StartupWithWindows = reader.GetInt32(5),
                    ProcessId = reader.GetInt32(6)
                };
            }
        }
    }
}
