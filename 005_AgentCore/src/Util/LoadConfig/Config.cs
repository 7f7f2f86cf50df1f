namespace AgentCore.Util.LoadConfig
{
    /// <summary>
    /// The agent's settings for this process, set from the orchestrator's environment or the stored plugin settings.
    /// </summary>
    public static class Config
    {
        public static string Name { get; set; }
        public static string Host { get; set; }
        public static string TokenIntegration { get; set; }
        public static string ClientId { get; set; }
        public static string UrlBase { get; set; }
    }
}
