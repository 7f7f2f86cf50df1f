/*
 * Gives the ADO.NET database classes one way to test a connection and one way to read a command's
 * rows as JSON. Each method disposes the connection it is passed before returning, so every call
 * needs a fresh connection.
 */
using Newtonsoft.Json.Linq;
using System.Data.Common;

namespace AgentCore.Components
{
    /// <summary>
    /// What the ADO.NET databases share: opening a connection, and reading a command's rows as JSON objects.
    /// </summary>
    internal static class DbRows
    {
        public static void Open(DbConnection connection)
        {
            using (connection)
                connection.Open();
        }

        public static JArray Select(DbConnection connection, string command, int timeout)
        {
            using (connection)
            {
                connection.Open();
                using (var dbCommand = connection.CreateCommand())
                {
                    dbCommand.CommandText = command;
                    dbCommand.CommandTimeout = timeout;
                    using (var reader = dbCommand.ExecuteReader())
                    {
                        var rows = new JArray();
                        while (reader.Read())
                        {
                            var row = new JObject();
                            // Each column becomes a property named by the reader's column name,
                            // and DBNull becomes JSON null. If two columns share a name, only the
                            // later value is kept.
                            for (int i = 0; i < reader.FieldCount; i++)
                                row[reader.GetName(i)] = reader.IsDBNull(i) ? JValue.CreateNull() : JToken.FromObject(reader.GetValue(i));
                            rows.Add(row);
                        }
                        return rows;
                    }
                }
            }
        }
    }
}
