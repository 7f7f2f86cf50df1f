/*
 * Connects to a database described by deserialized settings, runs one command with a 30-row cap
 * and prints the outcome to the console. Start runs TestConnection before ExecuteCommand, because
 * the first builds the connection and stores it in _connection, which the second needs. Errors
 * from the database calls in either step are caught and printed, so the command is still attempted
 * after a failed connection test. Long string values in the result are cut before printing.
 */
using AgentCore.Components;
using AgentCore.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;


namespace CommunicationAgent.Database
{
    /// <summary>
    /// Selects both the connection class and the limit syntax in DatabaseFactory; a value outside
    /// these members makes either factory method throw.
    /// </summary>
    internal enum DatabaseTypeENUM
    {
        MySQL,
        PostgreSQL,
        SQLServer,
        Oracle,
        SQLite,
        MongoDb
    }

    /// <summary>
    /// Filled by Newtonsoft.Json from the first agent argument and matched to these public fields
    /// by name. For SQLite, Host holds the file path.
    /// </summary>
    internal class DatabaseSandboxInfo
    {
        public string Username;
        public string Password;
        public string Host;
        public string Port;
        public string DatabaseName;
        public DatabaseTypeENUM DatabaseType;
    }

    internal class DatabaseSandbox : ICommunicationAgent
    {
        private string _command;
        private IDataBase _connection;
        public DatabaseSandboxInfo _info;
        public DatabaseSandbox(string command, DatabaseSandboxInfo info)
        {
            _command = command;
            _info = info;
        }
        /// <summary>
        /// Without a command, ExecuteCommand stops after printing that none was given.
        /// </summary>
        public DatabaseSandbox(DatabaseSandboxInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// The delegate invokes its targets in the order they were added. If CreateDatabase throws,
        /// the exception leaves Start before ExecuteCommand runs, because that call sits outside
        /// TestConnection's try.
        /// </summary>
        public void Start()
        {
            Action run = null;
            run += TestConnection;
            run += ExecuteCommand;
            run?.Invoke();
        }

        private void TestConnection()
        {
            // create the connection based on the database type
            _connection = DatabaseFactory.CreateDatabase(_info);

            if (_connection is null)
            {
                Console.WriteLine("No database connection established.");
                return;
            }
            Console.WriteLine($"Testing connection to {_info.Host}:{_info.Port} as {_info.Username}");
            try
            {
                _connection.Run();
                if (_connection != null)
                    Console.WriteLine($"{_info.DatabaseType} connection successful.");
                else
                    Console.WriteLine($"{_info.DatabaseType} connection failed.");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error while connecting with {_info.DatabaseType}.");
                Console.WriteLine($"Error message: {e.Message}");
            }
        }

        private void ExecuteCommand()
        {
            if (_connection is null)
            {
                Console.WriteLine("No database connection established.");
                return;
            }

            if (string.IsNullOrEmpty(_command))
            {
                Console.WriteLine("No command provided to execute.");
                return;
            }
            try
            {
                Console.WriteLine($"Executing command: {_command}");
                // The log above shows the command as given, while the stored and executed command
                // is the capped one.
                _command = DatabaseFactory.FormatCommand(_command, _info.DatabaseType);
                _connection.Command = _command;
                _connection.Select();

                // In each result row, strings longer than 100 characters are shortened before the
                // result is printed.
                var result = TruncateJArrayResults(_connection.Result, 100);

                Console.WriteLine($"Command executed successfully. Result: {result}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error executing command: {e.Message}");
            }
        }

        /// <summary>
        /// Changes the given array in place and returns that same array. Only string properties
        /// directly on top-level JObject items are checked; nested objects, arrays and non-object
        /// items stay unchanged. For example, a 150-character value with a maximum of 100 becomes
        /// its first 100 characters plus "...", 103 characters in all.
        /// </summary>
        public static JArray TruncateJArrayResults(JArray results, int maxStringLength = 1000)
        {

            foreach (var item in results.OfType<JObject>())
            {
                foreach (var prop in item.Properties().ToList())
                {
                    if (prop.Value.Type == JTokenType.String)
                    {
                        string value = prop.Value.ToString();
                        if (value.Length > maxStringLength)
                        {
                            prop.Value = value.Substring(0, maxStringLength) + "...";
                        }
                    }
                }
            }
            return results;
        }
    }
}
