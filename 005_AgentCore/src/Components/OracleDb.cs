/*
 * Reads Oracle through ODP.NET using a //Server:Port/Database data source, with Port defaulting to
 * 1521. Run and Select go through DbRows.
 */
using Newtonsoft.Json.Linq;
using Oracle.ManagedDataAccess.Client;

namespace AgentCore.Components
{
    public class OracleDb : DataBase, IDataBase
    {
        JArray IDataBase.Result => (JArray)Result;

        /// <summary>
        /// With Server db1, an empty Port and Database ORCL, this gives //db1:1521/ORCL.
        /// </summary>
        private OracleConnection Connection() => new OracleConnection(new OracleConnectionStringBuilder
        {
            DataSource = $"//{Server}:{(string.IsNullOrEmpty(Port) ? "1521" : Port)}/{Database}",
            UserID = UserName,
            Password = Password,
            ConnectionTimeout = Timeout
        }.ConnectionString);

        public void Run() => DbRows.Open(Connection());

        // ODP.NET rejects a trailing ';', which the command leaves off.
        public void Select() => Result = DbRows.Select(Connection(), Command.TrimEnd().TrimEnd(';'), Timeout);
    }
}
