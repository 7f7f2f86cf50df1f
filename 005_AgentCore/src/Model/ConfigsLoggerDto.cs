namespace AgentCore.Model
{
    /// <summary>
    /// A client's log settings: the archive size in bytes, the days archives are kept, and the minimum level.
    /// </summary>
    public class ConfigsLoggerDto
    {
        public string ClientId { get; set; }
        public long LogSize { get; set; }
        public int LogDays { get; set; }
        public string Level { get; set; }

        public ConfigsLoggerDto(string clientId, long logSize, int logDays, string level)
        {
            ClientId = clientId;
            LogSize = logSize;
            LogDays = logDays;
            Level = level;
        }

        public override bool Equals(object obj)
        {
            return obj is ConfigsLoggerDto other
                && ClientId == other.ClientId
                && LogSize == other.LogSize
                && LogDays == other.LogDays
                && Level == other.Level;
        }

        public override int GetHashCode()
        {
            return (ClientId, LogSize, LogDays, Level).GetHashCode();
        }
    }
}
