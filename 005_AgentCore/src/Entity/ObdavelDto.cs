namespace AgentCore.Entity
{
    public class ObdavelDto
    {
        /// <summary>
        /// The company integration token kept for calls to the orchestrator.
        /// </summary>
        public static string Token { get; private set; }

        public void CompanyToken(string token)
        {
            Token = token;
        }
    }
}
