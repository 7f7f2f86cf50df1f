using AgentCore.Model.Map;

namespace AgentCore.Model.Context
{
    /// <summary>
    /// The advanced settings, one record a client id.
    /// </summary>
    public static class PluginsAdvancedSettings
    {
        /// <summary>
        /// The client's stored advanced settings, or null when nothing is stored.
        /// </summary>
        public static PluginsAdvancedSettingsDto GetPluginsAdvancedSettingsByClientId(string clientId)
        {
            using (var connection = DatabaseMap.Open())
            using (var command = DatabaseMap.Command(connection,
                "SELECT RunAsAdmin, UnlockSession FROM PluginsAdvancedSettings WHERE ClientId IS @clientId;", ("@clientId", clientId)))
            using (var reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    return null;
                return new PluginsAdvancedSettingsDto { ClientId = clientId, RunAsAdmin = reader.GetBoolean(0), UnlockSession = reader.GetBoolean(1) };
            }
        }

        /// <summary>
        /// Stores the settings, replacing what was stored for the client id.
        /// </summary>
        public static void UpdatePluginsAdvancedSettings(PluginsAdvancedSettingsDto settings)
        {
            using (var connection = DatabaseMap.Open())
            using (var command = DatabaseMap.Command(connection,
                "DELETE FROM PluginsAdvancedSettings WHERE ClientId IS @clientId;" +
                "INSERT INTO PluginsAdvancedSettings (ClientId, RunAsAdmin, UnlockSession) VALUES (@clientId, @runAsAdmin, @unlockSession);",
                ("@clientId", settings.ClientId), ("@runAsAdmin", settings.RunAsAdmin), ("@unlockSession", settings.UnlockSession)))
                command.ExecuteNonQuery();
        }
    }
}
