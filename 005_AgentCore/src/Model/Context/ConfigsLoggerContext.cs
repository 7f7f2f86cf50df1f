using AgentCore.Model.Map;

namespace AgentCore.Model.Context
{
    /// <summary>
    /// The log settings, one record a client id.
    /// </summary>
    public static class ConfigsLoggerContext
    {
        /// <summary>
        /// The client's stored log settings, or null when nothing is stored.
        /// </summary>
        public static ConfigsLoggerDto GetConfigLogByClientId(string clientId)
        {
            using (var connection = DatabaseMap.Open())
            using (var command = DatabaseMap.Command(connection,
                "SELECT LogSize, LogDays, Level FROM ConfigsLogger WHERE ClientId IS @clientId;", ("@clientId", clientId)))
            using (var reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                return new ConfigsLoggerDto(clientId, reader.GetInt64(0), reader.GetInt32(1), reader.IsDBNull(2) ? null : reader.GetString(2));
            }
        }

        /// <summary>
        /// Stores the settings, replacing what was stored for the client id.
        /// </summary>
        public static void UpdateConfigLog(ConfigsLoggerDto config)
        {
            using (var connection = DatabaseMap.Open())
            using (var command = DatabaseMap.Command(connection,
                "DELETE FROM ConfigsLogger WHERE ClientId IS @clientId;" +
                "INSERT INTO ConfigsLogger (ClientId, LogSize, LogDays, Level) VALUES (@clientId, @logSize, @logDays, @level);",
                ("@clientId", config.ClientId), ("@logSize", config.LogSize), ("@logDays", config.LogDays), ("@level", config.Level)))
                command.ExecuteNonQuery();
        }
    }
}
