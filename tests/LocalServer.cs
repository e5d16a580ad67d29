/*
 * Runs the event server as a child dotnet process, using EventServer.dll from the test output
 * folder, on a free loopback port. While an instance lives, three environment variables point at
 * that server, and games started in that time use it. The constructor picks a port, starts the
 * process, collects its standard output under a lock, and waits for the listening line before
 * setting the variables. Dispose clears the variables first and then kills the process, waits for
 * it to exit and releases it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// The event server stand-in on a free port, with the game's three addresses pointed at it for
/// the games started meanwhile: the reachability check verifies, the store connects and the
/// event is fetched. What the server prints is kept.
/// </summary>
public sealed class LocalServer : IDisposable
{
    /// <summary>
    /// Every one of these variables gets the same base URL, so reachability checks, the event
    /// service and the time service all reach this one server.
    /// </summary>
    private static readonly string[] Variables = { "ZR_REACHABILITY_URL", "ZR_EVENT_SERVER_URL", "ZR_TIME_SERVER_URL" };
    private readonly Process mProcess;
    /// <summary>
    /// Filled from the process's output callback and read by tests through the output property, so
    /// every access locks on the list itself.
    /// </summary>
    private readonly List<string> mOutput = new List<string>();

    public LocalServer()
    {
        // Binding to port 0 makes the system choose a free port. The listener is stopped at once
        // so the server process can bind that port itself.
        TcpListener lProbe = new TcpListener(IPAddress.Loopback, 0);
        lProbe.Start();
        int lPort = ((IPEndPoint)lProbe.LocalEndpoint).Port;
        lProbe.Stop();
        ProcessStartInfo lStart = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        lStart.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "EventServer.dll"));
        lStart.ArgumentList.Add(lPort.ToString(CultureInfo.InvariantCulture));
        mProcess = new Process { StartInfo = lStart };
        mProcess.OutputDataReceived += (iSender, iLine) =>
        {
            lock (mOutput)
            {
                // Null data marks the end of the output stream and is not stored.
                if (iLine.Data != null)
                {
                    mOutput.Add(iLine.Data);
                }
            }
        };
        mProcess.Start();
        // The output callback only runs after BeginOutputReadLine, so nothing is collected before
        // this call.
        mProcess.BeginOutputReadLine();
        // Polls up to 100 times at 100 ms, about ten seconds in all, until the server prints its
        // listening line. The assert that follows fails the test if the line never comes.
        for (int i = 0; i < 100 && !output.Any(_line => _line.StartsWith("Event server listening")); i++)
        {
            Thread.Sleep(100);
        }
        Assert.Contains(output, _line => _line.StartsWith("Event server listening"));
        // The variables are set only after the server is listening, so a game started afterwards
        // reaches a live server.
        foreach (string lVariable in Variables)
        {
            Environment.SetEnvironmentVariable(lVariable, "http://127.0.0.1:" + lPort + "/");
        }
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can enumerate it while more output arrives.
    /// </summary>
    public List<string> output
    {
        get
        {
            lock (mOutput)
            {
                return mOutput.ToList();
            }
        }
    }

    public void Dispose()
    {
        // Setting a variable to null removes it, so games started after disposal no longer see the
        // server's address.
        foreach (string lVariable in Variables)
        {
            Environment.SetEnvironmentVariable(lVariable, null);
        }
        mProcess.Kill();
        mProcess.WaitForExit();
        mProcess.Dispose();
    }
}
