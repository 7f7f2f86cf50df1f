/*
 * Opens the SQLite file at FilePath through Microsoft.Data.Sqlite and reads rows through DbRows,
 * like the other ADO.NET databases.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace AgentCore.Components
{
    public class SQLite : DataBase, IDataBase
    {
        public string FilePath { get; set; }

        JArray IDataBase.Result => (JArray)Result;

        // ReadWrite: a connection test on a missing file fails instead of creating it.
        private SqliteConnection Connection() => new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = FilePath,
            Mode = SqliteOpenMode.ReadWrite,
            DefaultTimeout = Timeout
        }.ConnectionString);

        /// <summary>
        /// Only checks that the file opens in read-write mode; there is no server, port or login
        /// here.
        /// </summary>
        public void Run() => DbRows.Open(Connection());

        public void Select() => Result = DbRows.Select(Connection(), Command, Timeout);
    }
}
