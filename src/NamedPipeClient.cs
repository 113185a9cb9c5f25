/*
 * Sends lines of text to a local named pipe server. It connects on the first send and reuses that
 * connection for later messages.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace Sytazo.Updater;

internal class NamedPipeClient : IDisposable
{
    private bool _disposed;

    private readonly NamedPipeClientStream _pipeClient;

    public NamedPipeClient(string pipeName)
    {
        _pipeClient = new NamedPipeClientStream(pipeName);
    }

    public void SendMessage(string message)
    {
        try
        {
            if (!_pipeClient.IsConnected)
            {
                // Waits up to 10000 ms. A timeout throws and is logged, and the message is
                // dropped.
                _pipeClient.Connect(10000);
            }

            using StreamWriter sw = new StreamWriter(_pipeClient, leaveOpen: true);
            // The writer leaves the pipe open when it is disposed, so the next message can reuse
            // the connection.
            sw.WriteLine(message);
            sw.Flush();
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
    }

    public void Dispose()
    {
        if (_disposed || _pipeClient == null)
        {
            return;
        }

        _pipeClient.Dispose();
        _disposed = true;
    }
}
