/*
 * Reads SQL Server through Microsoft.Data.SqlClient, with each call going through DbRows.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace AgentCore.Components
{
    public class SqlServer : DataBase, IDataBase
    {
        JArray IDataBase.Result => (JArray)Result;

        /// <summary>
        /// SQL Server takes its port after a comma, so Server sql1 with Port 1444 gives sql1,1444.
        /// With no Port, the driver's default applies.
        /// </summary>
        private SqlConnection Connection() => new SqlConnection(new SqlConnectionStringBuilder
        {
            DataSource = string.IsNullOrEmpty(Port) ? Server : Server + "," + Port,
            InitialCatalog = Database,
            UserID = UserName,
            Password = Password,
            ConnectTimeout = Timeout
        }.ConnectionString);

        public void Run() => DbRows.Open(Connection());

        public void Select() => Result = DbRows.Select(Connection(), Command, Timeout);
    }
}
