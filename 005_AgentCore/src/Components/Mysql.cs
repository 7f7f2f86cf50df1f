/*
 * Reads MySQL through MySqlConnector, with Port defaulting to 3306. Both Run and Select pass a
 * fresh connection to DbRows.
 */
using MySqlConnector;
using Newtonsoft.Json.Linq;

namespace AgentCore.Components
{
    public class Mysql : DataBase, IDataBase
    {
        public string DatabaseName { get; set; }
        public string Url { get; set; }

        JArray IDataBase.Result => (JArray)Result;

        /// <summary>
        /// Builds a new connection on each call because DbRows disposes the one it receives.
        /// </summary>
        private MySqlConnection Connection() => new MySqlConnection(new MySqlConnectionStringBuilder
        {
            Server = Url,
            Port = string.IsNullOrEmpty(Port) ? 3306 : uint.Parse(Port),
            Database = DatabaseName,
            UserID = UserName,
            Password = Password,
            ConnectionTimeout = (uint)Timeout
        }.ConnectionString);

        public void Run() => DbRows.Open(Connection());

        public void Select() => Result = DbRows.Select(Connection(), Command, Timeout);
    }
}
