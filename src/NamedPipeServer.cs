/*
 * Runs a named pipe server that raises MessageReceived for each line a client sends, and it serves
 * several clients at once. Once a client connects, its listener thread calls Run to start a fresh
 * server instance on another background thread, and only then reads. This way another client can
 * connect while the first is being served, with up to 64 instances sharing the name. Every
 * instance is recorded in PipeServers so that Stop can close all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Sytazo.Updater;

internal static class NamedPipeServer
{
    private static readonly List<NamedPipeServerStream> PipeServers = new List<NamedPipeServerStream>();

    private static string _pipeName;

    public static event Action<string> MessageReceived;

    public static void Run(string pipeName)
    {
        _pipeName = pipeName;
        Thread thread = new Thread(RunInner)
        {
            IsBackground = true
        };
        thread.Start();
    }

    public static void Stop()
    {
        lock (PipeServers)
        {
            foreach (var item in PipeServers)
            {
                item.Close();
            }
        }
    }

    private static void RunInner()
    {
        using NamedPipeServerStream pipeServer = CreateNewPipeServer();
        lock (PipeServers)
        {
            PipeServers.Add(pipeServer);
        }

        pipeServer.WaitForConnection();
        Run(_pipeName);
        try
        {
            bool isNotDisconnect = true;
            while (isNotDisconnect)
            {
                StreamReader sr = new StreamReader(pipeServer);
                while (pipeServer.CanRead && sr.ReadLine() is { } message)
                {
                    // Raised on this pipe thread, not the UI thread, and one message at a time for
                    // each connection.
                    MessageReceived?.Invoke(message);
                    if (!pipeServer.IsConnected)
                    {
                        isNotDisconnect = false;
                        break;
                    }
                }

                // ReadLine gives null once the client has gone; a broken pipe reports not connected.
                isNotDisconnect = pipeServer.IsConnected;
                Thread.Sleep(50);
            }
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
        finally
        {
            pipeServer.Close();
        }
    }

    private static NamedPipeServerStream CreateNewPipeServer()
    {
        // Message mode in both directions, at most 64 instances for this name, and 1024-byte in
        // and out buffers.
        return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 64, PipeTransmissionMode.Message,
            PipeOptions.WriteThrough, 1024, 1024);
    }
}
