namespace AgentCore.Model
{
    /// <summary>
    /// The runtime's own settings, as the window shows them and the local store keeps them.
    /// </summary>
    public class PluginSettingsDto
    {
        public string ClientId { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public string TokenIntegration { get; set; }
        public string UrlBase { get; set; }
        public int StartupWithWindows { get; set; }
        public int ProcessId { get; set; }
    }
}
