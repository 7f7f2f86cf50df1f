/*
 * Runs the CommunicationAgent program as a child process and checks what it prints for the
 * DatabaseConnection agent: a capped query on SQLite, MariaDB and PostgreSQL, a wrong launch key,
 * an unknown agent, a failed connection and a failed query. Helpers.Run returns standard output
 * followed by standard error, so error text lands in the same string. Two theories call
 * DatabaseFactory.FormatCommand and XPathUtils.GetXPathWindowsComponent directly to pin their
 * rewriting rules.
 */
using AgentCore.Util;
using CommunicationAgent.Database;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests;

/// <summary>
/// The DatabaseConnection agent, run as the orchestrator launches it. MariaDB and PostgreSQL hold the
/// agenttest database that .ci/run creates: table items, 40 rows, the first name 150 characters long.
/// </summary>
public class DatabaseAgentTests
{
    /// <summary>
    /// Sent as the first argument; WrongLaunchKeyPrintsNothing shows that any other key gives empty
    /// output.
    /// </summary>
    private const string Key = "AGENT_LAUNCH_KEY_PLACEHOLDER";
    /// <summary>
    /// Second argument, the environment JSON; both tests that reach the agent pass it unchanged.
    /// </summary>
    private const string Environment = "{\"UrlBase\":\"http://127.0.0.1:5080/\",\"Language\":\"en-US\"}";
    private const string MariaDb = "{\"DatabaseType\":\"MySQL\",\"Host\":\"127.0.0.1\",\"Port\":\"3306\",\"Username\":\"agent\",\"Password\":\"agentpass\",\"DatabaseName\":\"agenttest\"}";
    private const string PostgreSql = "{\"DatabaseType\":\"PostgreSQL\",\"Host\":\"127.0.0.1\",\"Port\":\"5432\",\"Username\":\"agent\",\"Password\":\"agentpass\",\"DatabaseName\":\"agenttest\"}";

    /// <summary>
    /// Argument order is launch key, environment, agent type, connection JSON, then the command.
    /// </summary>
    private static string Agent(params string[] args) => Helpers.Run("CommunicationAgent", args);

    private static string SqliteFile()
    {
        // A new file name on each call gives each test its own database.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        using var connection = new SqliteConnection("Data Source=" + path);
        connection.Open();
        using var command = connection.CreateCommand();
        // Builds the same items table as the server databases: 40 rows from a recursive count up
        // to 40, row 1 named by printf repeating 'x' 150 times through the precision on %c, the
        // other rows named 'item N'.
        command.CommandText = "CREATE TABLE items (id INTEGER PRIMARY KEY, name TEXT);"
            + "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 40) "
            + "INSERT INTO items SELECT i, CASE WHEN i = 1 THEN printf('%.150c', 'x') ELSE 'item ' || i END FROM n;";
        command.ExecuteNonQuery();
        return path;
    }

    [Theory]
    [InlineData("SQLite")]
    [InlineData("MariaDB")]
    [InlineData("PostgreSQL")]
    public void QueryReturnsAtMostThirtyRowsWithLongStringsCut(string database)
    {
        // For SQLite the connection JSON carries the database file path in Host.
        string connection = database switch
        {
            "SQLite" => new JObject { ["DatabaseType"] = "SQLite", ["Host"] = SqliteFile() }.ToString(),
            "MariaDB" => MariaDb,
            _ => PostgreSql
        };
        // Asks for 500 rows, so the cap to 30 comes from the agent and not from the query.
        string output = Agent(Key, Environment, "DatabaseConnection", connection, "SELECT id, name FROM items ORDER BY id LIMIT 500;");

        // MariaDB is reached with DatabaseType MySQL, so the agent reports it under that name.
        Assert.Contains((database == "MariaDB" ? "MySQL" : database) + " connection successful.", output);
        Assert.Contains("Executing command: SELECT id, name FROM items ORDER BY id LIMIT 500;", output);
        // The rows are the JSON text between the result marker and the exit line, so that slice is
        // parsed as an array.
        int start = output.IndexOf("Command executed successfully. Result: ") + "Command executed successfully. Result: ".Length;
        var rows = JArray.Parse(output[start..output.IndexOf("Exiting CommunicationAgent.")]);
        Assert.Equal(30, rows.Count);
        // The 150-character name comes back cut to its first 100 characters followed by three
        // dots.
        Assert.Equal(new string('x', 100) + "...", (string)rows[0]["name"]!);
        Assert.Equal(new JObject { ["id"] = 2, ["name"] = "item 2" }, rows[1]);
    }

    [Fact]
    public void WrongLaunchKeyPrintsNothing()
    {
        // Not even the exit line is printed when the key does not match.
        Assert.Equal("", Agent("other-key", Environment, "DatabaseConnection", MariaDb, "SELECT 1"));
    }

    [Fact]
    public void UnknownAgentIsReported()
    {
        // Exact output with \n endings: one error line naming the type, then the exit line.
        Assert.Equal("Error: Unknown agent type: Nope\nExiting CommunicationAgent.\n", Agent(Key, Environment, "Nope", "x"));
    }

    [Theory]
    [InlineData("MySQL", "{\"DatabaseType\":\"MySQL\",\"Host\":\"127.0.0.1\",\"Port\":\"3306\",\"Username\":\"agent\",\"Password\":\"wrong\",\"DatabaseName\":\"agenttest\"}")]
    [InlineData("SQLite", "{\"DatabaseType\":\"SQLite\",\"Host\":\"/nonexistent/dir/agent.db\"}")]
    public void ConnectionThatFailsIsReported(string type, string connection)
    {
        string output = Agent(Key, Environment, "DatabaseConnection", connection, "SELECT 1");

        // The connection error is reported, no success line follows, and the command is still
        // attempted and reported as failed.
        Assert.Contains($"Error while connecting with {type}.\nError message: ", output);
        Assert.DoesNotContain("connection successful", output);
        Assert.Contains("Error executing command: ", output);
    }

    [Fact]
    public void QueryThatFailsIsReported()
    {
        string connection = new JObject { ["DatabaseType"] = "SQLite", ["Host"] = SqliteFile() }.ToString();
        string output = Agent(Key, Environment, "DatabaseConnection", connection, "SELECT * FROM missing");

        Assert.Contains("SQLite connection successful.", output);
        // The connection succeeds here, so the error text is the query error SQLite itself raises.
        Assert.Contains("Error executing command: SQLite Error 1: 'no such table: missing'.", output);
    }

    /// <summary>
    /// Every case trims a trailing semicolon and spaces and ends with one. MySQL and PostgreSQL put
    /// the query in parentheses with LIMIT 30, replacing any LIMIT; SQLite swaps its LIMIT for 30;
    /// SQL Server inserts or replaces TOP 30 (after DISTINCT), uses OFFSET/FETCH when there is
    /// ORDER BY, and leaves UPDATE alone; Oracle wraps with ROWNUM; MongoDb appends or replaces
    /// .limit(30).
    /// </summary>
    [Theory]
    [InlineData("MySQL", "SELECT * FROM t LIMIT 500; ", "(SELECT * FROM t) LIMIT 30;")]
    [InlineData("PostgreSQL", "select * from t limit 5", "(select * from t) LIMIT 30;")]
    [InlineData("SQLite", "SELECT * FROM t LIMIT 5;", "SELECT * FROM t LIMIT 30;")]
    [InlineData("SQLServer", "SELECT * FROM t;", "SELECT TOP 30 * FROM t;")]
    [InlineData("SQLServer", "SELECT DISTINCT a FROM t", "SELECT DISTINCT TOP 30 a FROM t;")]
    [InlineData("SQLServer", "SELECT TOP 5 * FROM t", "SELECT TOP 30 * FROM t;")]
    [InlineData("SQLServer", "SELECT * FROM t ORDER BY id", "(SELECT * FROM t ORDER BY id OFFSET 0 ROWS FETCH NEXT 30 ROWS ONLY);")]
    [InlineData("SQLServer", "UPDATE t SET a = 1", "UPDATE t SET a = 1;")]
    [InlineData("Oracle", "SELECT * FROM t WHERE a = 1;", "SELECT * FROM (SELECT * FROM t WHERE a = 1) WHERE ROWNUM <= 30;")]
    [InlineData("MongoDb", "db.items.find({})", "db.items.find({}).limit(30)")]
    [InlineData("MongoDb", "db.items.find({\"a\":1}).limit(500)", "db.items.find({\"a\":1}).limit(30)")]
    public void FormatCommandCapsEveryQueryAtThirtyRows(string type, string command, string expected)
    {
        Assert.Equal(expected, DatabaseFactory.FormatCommand(command, Enum.Parse<DatabaseTypeENUM>(type)));
    }

    /// <summary>
    /// /root is dropped, and everything before an indexed step is put in parentheses, nesting once
    /// per indexed step; /Window[1] at the start has nothing before it, so nothing is grouped.
    /// </summary>
    [Theory]
    [InlineData("/root/Window/Pane[2]", "(/Window)/Pane[2]")]
    [InlineData("/root/Window/Pane[2]/Edit[1]", "((/Window)/Pane[2])/Edit[1]")]
    [InlineData("/root/Window[1]/Pane", "/Window[1]/Pane")]
    [InlineData("/root", "")]
    public void XPathOfAWindowsComponentDropsTheRootAndGroupsIndexedSteps(string xPath, string expected)
    {
        Assert.Equal(expected, XPathUtils.GetXPathWindowsComponent(xPath));
    }
}
