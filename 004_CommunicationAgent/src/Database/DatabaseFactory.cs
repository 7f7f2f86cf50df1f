/*
 * Turns deserialized connection settings into a concrete IDataBase for one of six engines. It also
 * rewrites a user's query so that it returns at most 30 rows, in that engine's own syntax.
 * DatabaseSandbox calls CreateDatabase first to build the connection, then FormatCommand on the
 * raw command before running it. Both methods switch on the same DatabaseTypeENUM value and throw
 * ArgumentException for any value outside its six members.
 */
using AgentCore.Components;
using System;
using System.Text.RegularExpressions;

namespace CommunicationAgent.Database
{
    internal class DatabaseFactory
    {
        /// <summary>
        /// Maps the shared settings onto each engine's own property names: Host becomes Url, Host,
        /// Server or a file path, and DatabaseName becomes DatabaseName or Database. Each returned
        /// object has a fixed Name and Label and a Timeout of 60.
        /// </summary>
        public static IDataBase CreateDatabase(DatabaseSandboxInfo info)
        {
            // Create the appropriate database connection based on the database type
            switch (info.DatabaseType)
            {
                case DatabaseTypeENUM.MySQL:
                    return new Mysql { 
                        Name = "dbMysql",
                        Label = "MySQL",
                        DatabaseName = info.DatabaseName,
                        Url = info.Host,
                        Port = info.Port,
                        UserName = info.Username,
                        Password = info.Password,
                        Timeout = 60
                    };

                case DatabaseTypeENUM.PostgreSQL:
                    return new Postgre
                    {
                        Name = "dbPostgre",
                        Label = "PostgreSQL",
                        DatabaseName = info.DatabaseName,
                        Host = info.Host,
                        Port = info.Port,
                        UserName = info.Username,
                        Password = info.Password,
                        Timeout = 60
                    };

                // SQLite reads only the file path, which is taken from Host; the port, database
                // name and credentials are ignored.
                case DatabaseTypeENUM.SQLite:
                    return new SQLite
                    {
                        Name = "dbSqlite",
                        Label = "SQLite",
                        FilePath = info.Host,
                        Timeout = 60
                    };

                case DatabaseTypeENUM.SQLServer:
                    return new SqlServer
                    {
                        Name = "dbSqlServer",
                        Label = "SQLServer",
                        Database = info.DatabaseName,
                        Server = info.Host,
                        Port = info.Port,
                        UserName = info.Username,
                        Password = info.Password,
                        Timeout = 60
                    };

                case DatabaseTypeENUM.Oracle:
                    return new OracleDb
                    {
                        Name = "dbOracle",
                        Label = "Oracle",
                        Database = info.DatabaseName,
                        Server = info.Host,
                        Port = info.Port,
                        UserName = info.Username,
                        Password = info.Password,
                        Timeout = 60
                    };

                case DatabaseTypeENUM.MongoDb:
                    return new MongoDb
                    {
                        Name = "dbMongo",
                        Label = "MongoDB",
                        DatabaseName = info.DatabaseName,
                        Url = info.Host,
                        Port = info.Port,
                        Username = info.Username,
                        Password = info.Password,
                        Timeout = 60
                    };
                default:
                    throw new ArgumentException($"Unsuported DataBase Type: {info.DatabaseType}");
            }
        }

        /// <summary>
        /// A LIMIT clause with its offset in comma or OFFSET form, as MySQL, PostgreSQL and SQLite
        /// write it.
        /// </summary>
        private const string LimitClause = @"\sLIMIT\s+\d+(\s*,\s*\d+|\s+OFFSET\s+\d+)?";

        /// <summary>
        /// Each branch sets a cap of 30 rows. MySQL, PostgreSQL and SQLite have their own LIMIT
        /// stripped and replaced, and SQL Server gets TOP or OFFSET/FETCH. Oracle is wrapped in a
        /// ROWNUM filter, and MongoDB gets a .limit call.
        /// </summary>
        public static string FormatCommand(string command, DatabaseTypeENUM type)
        {
            // Surrounding whitespace and trailing semicolons are removed so that the command can
            // be wrapped or extended, e.g. " SELECT 1;; " becomes "SELECT 1".
            string cleanCommand = command.Trim().TrimEnd(';');

            switch (type)
            {
                case DatabaseTypeENUM.MySQL:
                case DatabaseTypeENUM.PostgreSQL:
                    // An existing LIMIT clause preceded by whitespace is removed with its offset so
                    // it cannot clash with the appended one, e.g. "SELECT * FROM t LIMIT 500" becomes
                    // "(SELECT * FROM t) LIMIT 30;".
                    string cleanSQLCommand = Regex.Replace(cleanCommand, LimitClause, "", RegexOptions.IgnoreCase);
                    return $"({cleanSQLCommand}) LIMIT 30;";
                case DatabaseTypeENUM.SQLServer:
                    // When the text contains ORDER BY anywhere, the cap is appended after it and
                    // TOP is left untouched, e.g. "SELECT a FROM t ORDER BY a" becomes "(SELECT a
                    // FROM t ORDER BY a OFFSET 0 ROWS FETCH NEXT 30 ROWS ONLY);".
                    if (Regex.IsMatch(cleanCommand, @"\bORDER\s+BY\b", RegexOptions.IgnoreCase))
                        return $"({cleanCommand} OFFSET 0 ROWS FETCH NEXT 30 ROWS ONLY);";
                    // Only a statement starting with SELECT receives TOP, after any DISTINCT and in
                    // place of an existing TOP; any other statement runs unchanged with no row cap.
                    return Regex.Replace(cleanCommand, @"^\s*SELECT\s+(DISTINCT\s+)?(TOP\s+\d+\s+)?", "SELECT $1TOP 30 ", RegexOptions.IgnoreCase) + ";";
                case DatabaseTypeENUM.Oracle:
                    // The whole query becomes a subquery, so any ORDER BY inside it is applied
                    // before ROWNUM numbers the rows, e.g. "SELECT * FROM t" becomes "SELECT *
                    // FROM (SELECT * FROM t) WHERE ROWNUM <= 30;".
                    return $"SELECT * FROM ({cleanCommand}) WHERE ROWNUM <= 30;";
                case DatabaseTypeENUM.MongoDb:
                    // The presence test ignores case. A command with no .limit( gets .limit(30)
                    // appended and no semicolon, e.g. "db.c.find({})" becomes
                    // "db.c.find({}).limit(30)".
                    if (cleanCommand.IndexOf(".limit(", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        return cleanCommand + ".limit(30)";
                    }
                    // Each .limit call with a plain number argument is set to 30, e.g.
                    // ".limit(500)" becomes ".limit(30)".
                    return Regex.Replace(cleanCommand, @"\.limit\(\d+\)", ".limit(30)");
                case DatabaseTypeENUM.SQLite:
                    // Unlike MySQL and PostgreSQL, the query is not wrapped in parentheses. The
                    // removed limit takes its offset with it, e.g. "SELECT * FROM t LIMIT 5 OFFSET
                    // 10" becomes "SELECT * FROM t LIMIT 30;".
                    string cleanSQLiteCommand = Regex.Replace(cleanCommand, LimitClause, "", RegexOptions.IgnoreCase);
                    return $"{cleanSQLiteCommand} LIMIT 30;";

                default:
                    throw new ArgumentException($"Unsuported DataBase Type: {type}");
            }
        }
    }
}
