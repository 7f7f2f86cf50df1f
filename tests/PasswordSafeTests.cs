/*
 * Tests the PasswordSafe program against one orchestrator process that OrchestratorFixture starts
 * on a free port for the whole class and kills on dispose. Login runs the program with user robot,
 * a password, the orchestrator url and a company token, and returns the trimmed output. The last
 * test checks that WebHttpRequest sends the headers added to it.
 */
using System.Diagnostics;
using System.Net;
using PasswordSafe;
using Xunit;

namespace Tests;

/// <summary>One stand-in orchestrator for the 002 tests.</summary>
public sealed class OrchestratorFixture : IDisposable
{
    private readonly Process _process;
    public string Url { get; }
    public OrchestratorFixture() => (_process, Url) = Helpers.StartOrchestrator();
    public void Dispose() => _process.Kill();
}

public class PasswordSafeTests : IClassFixture<OrchestratorFixture>
{
    private readonly string _url;
    public PasswordSafeTests(OrchestratorFixture orchestrator) => _url = orchestrator.Url;

    private string Login(string password, string companyToken = "company-token-1") =>
        Helpers.Run("PasswordSafe", "robot", password, _url, companyToken).Trim();

    [Theory]
    [InlineData("robot-secret")]
    [InlineData("cof.erp.robot")]
    public void PasswordOrVaultEntryLogsIn(string password)
    {
        // The token is 48 uppercase hex characters, as the orchestrator's auth endpoint
        // hex-encodes 24 random bytes.
        Assert.Matches("^\\{\"Message\":\"Token retornado com sucesso\",\"StatusCode\":200,\"Token\":\"[0-9A-F]{48}\"\\}$", Login(password));
    }

    [Fact]
    public void WrongAndEmptyPasswordsAreRefused()
    {
        Assert.Equal("{\"Message\":\"Erro ao autenticar\",\"StatusCode\":401,\"Token\":\"\"}", Login("wrong"));
        // An empty password is refused with 400, where a wrong one gets 401.
        Assert.Equal("{\"Message\":\"Senha está vaiza\",\"StatusCode\":400,\"Token\":\"\"}", Login(""));
    }

    [Fact]
    public void DuplicatedVaultNameIsRefused()
    {
        // A refused vault password prints two lines: the vault result, then the failed login.
        var lines = Login("cof.legacy.robot").Split('\n');
        Assert.Contains("\"StatusCode\":403", lines[0]);
        Assert.Contains("Erro ao autenticar", lines[1]);
    }

    [Theory]
    [InlineData("cof.erp.unknown", "company-token-1", 404)]
    [InlineData("cof.erp.robot", "other-company", 401)]
    public void VaultCallThatFailsIsReportedAndLoginFails(string password, string companyToken, int status)
    {
        var lines = Login(password, companyToken).Split('\n');
        Assert.Contains($"\"Message\":\"Chamada ao cofre não retornou status OK\",\"StatusCode\":{status}", lines[0]);
        Assert.Contains("Erro ao autenticar", lines[1]);
    }

    [Fact]
    public async Task SendAsyncSendsTheAddedHeaders()
    {
        using var server = new LocalHttpServer((c, _) => LocalHttpServer.Reply(c, "text/plain", "ok"));
        var request = new WebHttpRequest { Url = server.Url + "path", Method = HttpMethod.Get };
        request.Headers.Add("Authorization", "Company abc");

        var response = await request.SendAsync();

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("Company abc", Assert.Single(server.Requests).Headers["Authorization"]);
    }
}
