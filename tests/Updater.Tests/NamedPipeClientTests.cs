/*
 * Checks that two messages sent by one client reach the server in order, each as its own line, and
 * that the stream ends once that client is disposed.
 */
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Xunit;

namespace Sytazo.Updater.Tests;

/// <summary>
/// NamedPipeServer uses message mode, which only Windows has, so a byte-mode server stands in for it.
/// </summary>
public class NamedPipeClientTests
{
    [Fact]
    public async Task EachMessageOfOneClientArrives()
    {
        using var server = new NamedPipeServerStream("UpdaterTestPipe");
        // The wait starts before the client exists and is awaited only after the client is closed,
        // so the test does not stall waiting for a connection.
        var connected = server.WaitForConnectionAsync();
        using (var client = new NamedPipeClient("UpdaterTestPipe"))
        {
            client.SendMessage(GlobalConfig.ShowUpdaterMessage);
            client.SendMessage(GlobalConfig.ShowUpdaterMessage);
        }

        await connected;
        var reader = new StreamReader(server);
        Assert.Equal(GlobalConfig.ShowUpdaterMessage, await reader.ReadLineAsync());
        Assert.Equal(GlobalConfig.ShowUpdaterMessage, await reader.ReadLineAsync());
        // Null means end of stream: the client was disposed before any read, so nothing follows
        // the two messages.
        Assert.Null(await reader.ReadLineAsync());
    }
}
