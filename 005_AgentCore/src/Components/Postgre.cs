/*
 * Reads PostgreSQL through Npgsql, with Host and DatabaseName set here and Port defaulting to
 * 5432. Rows are read through DbRows.
 */
using Newtonsoft.Json.Linq;
using Npgsql;

namespace AgentCore.Components
{
    public class Postgre : DataBase, IDataBase
    {
        public string DatabaseName { get; set; }
        public string Host { get; set; }

        JArray IDataBase.Result => (JArray)Result;

        /// <summary>
        /// Timeout serves as Npgsql's connect timeout in seconds, and DbRows also uses it as the
        /// command timeout.
        /// </summary>
        private NpgsqlConnection Connection() => new NpgsqlConnection(new NpgsqlConnectionStringBuilder
        {
            Host = Host,
            Port = string.IsNullOrEmpty(Port) ? 5432 : int.Parse(Port),
            Database = DatabaseName,
            Username = UserName,
            Password = Password,
            Timeout = Timeout
        }.ConnectionString);

        public void Run() => DbRows.Open(Connection());

        public void Select() => Result = DbRows.Select(Connection(), Command, Timeout);
    }
}
