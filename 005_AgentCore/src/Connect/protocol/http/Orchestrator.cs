namespace AgentCore.Connect.protocol.http
{
    public static class Orchestrator
    {
        /// <summary>
        /// The orchestrator's base url, without a trailing '/'.
        /// </summary>
        public static string UrlBase { get; set; }
    }
}
