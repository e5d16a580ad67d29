using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.Commands;
using FubarDev.FtpServer.FileSystem.DotNet;
using FubarDev.FtpServer.ServerCommands;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

/// <summary>
/// Error reports of a development build reach a real FTP server: FubarDev's FTP server (NuGet) on
/// 127.0.0.1 with a temp folder as its file system, accepting the login the settings name.
/// </summary>
public sealed class FtpTests : IClassFixture<FtpTests.LocalFtpServer>, IDisposable
{
    private const string FtpVariable = "ZR_FTP_ADDRESS";
    private static readonly string[] NetworkVariables = { "ZR_REACHABILITY_URL", "ZR_TIME_SERVER_URL", "ZR_EVENT_SERVER_URL", "ZR_FTP_LOGIN", "ZR_FTP_PASSWORD" };

    private readonly LocalFtpServer mServer;
    private readonly HttpListener mSite = new HttpListener();

    /// <summary>
    /// Reachability and network time verify at a local site (every answer 204, with a Date header);
    /// the event server's port has nobody listening, so a game's event request logs an error.
    /// </summary>
    public FtpTests(LocalFtpServer iServer)
    {
        string lSiteUrl = "http://127.0.0.1:" + FreePort() + "/";
        mSite.Prefixes.Add(lSiteUrl);
        mSite.Start();
        Task.Run(() => Answer204(mSite));
        Environment.SetEnvironmentVariable("ZR_REACHABILITY_URL", lSiteUrl);
        Environment.SetEnvironmentVariable("ZR_TIME_SERVER_URL", lSiteUrl);
        Environment.SetEnvironmentVariable("ZR_EVENT_SERVER_URL", "http://127.0.0.1:" + FreePort() + "/");

        mServer = iServer;
        foreach (string lEntry in Directory.GetFileSystemEntries(mServer.root))
        {
            if (Directory.Exists(lEntry))
            {
                Directory.Delete(lEntry, true);
            }
            else
            {
                File.Delete(lEntry);
            }
        }
        Environment.SetEnvironmentVariable(FtpVariable, mServer.address);
    }

    public void Dispose()
    {
        mSite.Stop();
        mServer.sizeRefused = false;
        Environment.SetEnvironmentVariable(FtpVariable, null);
        foreach (string lVariable in NetworkVariables)
        {
            Environment.SetEnvironmentVariable(lVariable, null);
        }
    }

    /// <summary>
    /// A development build on Android whose event server is down: the game logs the failed event
    /// request as an error, the ExceptionTracker picks it up and FTPReporter uploads the report
    /// into a fresh root folder, today's folder, and a file named for the minute, logged in with
    /// the login and password that the settings name.
    /// </summary>
    [Fact]
    public void AnErrorInADevelopmentBuildOnAndroidIsUploadedToTheFtpServer()
    {
        Environment.SetEnvironmentVariable("ZR_FTP_LOGIN", "reporter");
        Environment.SetEnvironmentVariable("ZR_FTP_PASSWORD", "reports-" + Guid.NewGuid().ToString("N"));
        DateTime lStart = DateTime.Now;
        using (GameDriver lGame = new GameDriver(null, "--development", "--platform", "Android"))
        {
            // Frames run faster than real time; the HTTP round trips take real time (10 s at most).
            lGame.Send("wait 1");
            for (int i = 0; i < 100 && !lGame.log.Any(iLine => iLine.StartsWith("[Error] Event Request error:")); i++)
            {
                Thread.Sleep(100);
                lGame.Send("wait 0.1");
            }
            Assert.Contains(lGame.log, iLine => iLine.StartsWith("[Error] Event Request error:"));
            // The next frame hands the error to FTPReporter.
            lGame.Send("wait 0.1");

            string lText = WaitForFile(iText => iText.Contains("Event Request error:"));
            DateTime lEnd = DateTime.Now;

            string lFile = Assert.Single(Directory.GetFiles(mServer.root, "*", SearchOption.AllDirectories));
            Assert.Contains(Path.GetRelativePath(mServer.root, lFile), ReportPaths(lStart, lEnd));
            Assert.Matches(@"^(Recived from IP: \S+|Unable to determine IP\.)\nTime since startup: [0-9.]+\n\nError\nEvent Request error:\n", lText);
            Assert.Contains("EventServerClient.ProcessEventRequestCallback", lText);
        }
    }

    /// <summary>
    /// The same report to an FTP address where nobody listens: the upload thread's exception is
    /// printed once, as Unity logs it, not sent again as a new error, and the game goes on.
    /// </summary>
    [Fact]
    public void AReportThatCantReachTheFtpServerLeavesTheGameRunning()
    {
        Environment.SetEnvironmentVariable(FtpVariable, "ftp://127.0.0.1:" + FreePort());
        using (GameDriver lGame = new GameDriver(null, "--development", "--platform", "Android"))
        {
            lGame.Send("wait 1");
            for (int i = 0; i < 100 && !lGame.log.Any(iLine => iLine.StartsWith("[Exception] WebException")); i++)
            {
                Thread.Sleep(100);
                lGame.Send("wait 0.1");
            }
            // Time for a report of the report, were one sent.
            lGame.Send("wait 2");

            Assert.Single(lGame.log, iLine => iLine.StartsWith("[Exception] WebException"));
            Assert.Single(lGame.log, iLine => iLine.StartsWith("[Error]"));
            Assert.Contains(lGame.Look(), iLine => iLine.Contains("Button_StartRun"));
        }
    }

    /// <summary>
    /// The naming rules, by the game's own upload call: with the root folder already there
    /// (holding another day's folder) today's folder is added beside it, and each further report
    /// in the same minute gets " (n)" rather than overwriting the first; a text beyond ASCII arrives
    /// whole (the upload's length is its UTF-8 byte count).
    /// </summary>
    [Fact]
    public void ReportsOfOneMinuteAreNumberedInTodaysFolder()
    {
        string lOtherDay = Path.Combine(mServer.root, "ZR2ErrorLogs", "Error Logs on " + DateTime.Now.AddDays(-1).ToString("ddd dd.MM.yyy"));
        Directory.CreateDirectory(lOtherDay);
        // All three uploads must fall in one minute (each takes milliseconds here).
        if (DateTime.Now.Second >= 55)
        {
            Thread.Sleep(TimeSpan.FromSeconds(61 - DateTime.Now.Second));
        }
        DateTime lNow = DateTime.Now;
        FTPReporter.UploadErrorLog("first");
        FTPReporter.UploadErrorLog("second");
        FTPReporter.UploadErrorLog("third ÿ");

        string lName = ReportPaths(lNow, lNow).Single().Replace(".txt", string.Empty);
        Assert.Empty(Directory.GetFileSystemEntries(lOtherDay));
        Assert.Equal(2, Directory.GetDirectories(Path.Combine(mServer.root, "ZR2ErrorLogs")).Length);
        Assert.Equal("first", File.ReadAllText(Path.Combine(mServer.root, lName + ".txt")));
        Assert.Equal("second", File.ReadAllText(Path.Combine(mServer.root, lName + " (1).txt")));
        Assert.Equal("third ÿ", File.ReadAllText(Path.Combine(mServer.root, lName + " (2).txt")));
        Assert.Equal(3, Directory.GetFiles(mServer.root, "*", SearchOption.AllDirectories).Length);
    }

    /// <summary>
    /// A server without the size command (it answers 502): the upload ends at once with that
    /// answer, writing no file, rather than probing one numbered name after another.
    /// </summary>
    [Fact]
    public void AServerThatRefusesTheSizeProbeEndsTheUploadWithItsAnswer()
    {
        mServer.sizeRefused = true;
        Task lUpload = Task.Run(() => FTPReporter.UploadErrorLog("refused"));

        Assert.True(Task.WhenAny(lUpload, Task.Delay(TimeSpan.FromSeconds(10))).Result == lUpload, "the upload still probes");
        WebException lError = Assert.IsType<WebException>(lUpload.Exception.InnerException);
        Assert.Equal(FtpStatusCode.CommandNotImplemented, ((FtpWebResponse)lError.Response).StatusCode);
        Assert.Empty(Directory.GetFiles(mServer.root, "*", SearchOption.AllDirectories));
    }

    /// <summary>
    /// Where a report made between iStart and iEnd may be, relative to the server's root: the
    /// names FTPReporter gives, for each minute between.
    /// </summary>
    private static List<string> ReportPaths(DateTime iStart, DateTime iEnd)
    {
        List<string> lPaths = new List<string>();
        for (DateTime lMinute = iStart.AddSeconds(-iStart.Second); lMinute <= iEnd; lMinute = lMinute.AddMinutes(1))
        {
            lPaths.Add(Path.Combine("ZR2ErrorLogs", "Error Logs on " + lMinute.ToString("ddd dd.MM.yyy"), "Error Log on " + lMinute.ToString("ddd dd.MM.yyy 'At' HH:mm tt") + ".txt"));
        }
        return lPaths;
    }

    /// <summary>The text of the first file on the server that iDone accepts, within 20 s.</summary>
    private string WaitForFile(Func<string, bool> iDone)
    {
        for (int i = 0; i < 200; i++)
        {
            try
            {
                foreach (string lFile in Directory.GetFiles(mServer.root, "*", SearchOption.AllDirectories))
                {
                    string lText = File.ReadAllText(lFile);
                    if (iDone(lText))
                    {
                        return lText;
                    }
                }
            }
            catch (IOException)
            {
                // The server is still writing the file.
            }
            Thread.Sleep(100);
        }
        throw new TimeoutException("no report reached the FTP server");
    }

    private static void Answer204(HttpListener iSite)
    {
        try
        {
            while (iSite.IsListening)
            {
                HttpListenerContext lContext = iSite.GetContext();
                lContext.Response.StatusCode = 204;
                lContext.Response.Close();
            }
        }
        catch (HttpListenerException)
        {
            // Stopped.
        }
        catch (ObjectDisposedException)
        {
            // Stopped.
        }
    }

    private static int FreePort()
    {
        TcpListener lProbe = new TcpListener(IPAddress.Loopback, 0);
        lProbe.Start();
        int lPort = ((IPEndPoint)lProbe.LocalEndpoint).Port;
        lProbe.Stop();
        return lPort;
    }

    /// <summary>
    /// FubarDev's FTP server on 127.0.0.1 on a free port, over a temp folder, for this class's
    /// tests; it lets in only the login the settings name.
    /// </summary>
    public sealed class LocalFtpServer : IDisposable
    {
        private readonly ServiceProvider mServices;
        private readonly IFtpServerHost mHost;

        public string root { get; } = Path.Combine(Path.GetTempPath(), "zr-ftp-" + Guid.NewGuid().ToString("N"));
        public string address { get; }

        /// <summary>While set, the server answers the size command 502, as a server without it does.</summary>
        public bool sizeRefused { get; set; }

        public LocalFtpServer()
        {
            Directory.CreateDirectory(root);
            int lPort = FreePort();
            address = "ftp://127.0.0.1:" + lPort;
            ServiceCollection lServices = new ServiceCollection();
            lServices.Configure<DotNetFileSystemOptions>(iOptions => iOptions.RootPath = root);
            lServices.Configure<FtpServerOptions>(iOptions =>
            {
                iOptions.ServerAddress = "127.0.0.1";
                iOptions.Port = lPort;
            });
            lServices.AddFtpServer(iBuilder => iBuilder.UseDotNetFileSystem());
            lServices.AddSingleton<IMembershipProvider, ReporterLogin>();
            lServices.AddSingleton<IFtpCommandMiddleware>(new SizeRefusal(this));
            mServices = lServices.BuildServiceProvider();
            mHost = mServices.GetRequiredService<IFtpServerHost>();
            mHost.StartAsync(CancellationToken.None).Wait(TimeSpan.FromSeconds(10));
        }

        public void Dispose()
        {
            mHost.StopAsync(CancellationToken.None).Wait(TimeSpan.FromSeconds(10));
            mServices.Dispose();
            Directory.Delete(root, true);
        }
    }

    /// <summary>
    /// Lets in the login and password the settings name (ZR_FTP_LOGIN, ZR_FTP_PASSWORD), else those
    /// written in FTPReporter, nothing else.
    /// </summary>
    private sealed class ReporterLogin : IMembershipProvider
    {
        public Task<MemberValidationResult> ValidateUserAsync(string iName, string iPassword)
        {
            if (iName == (Environment.GetEnvironmentVariable("ZR_FTP_LOGIN") ?? "FTP_LOGIN_PLACEHOLDER") && iPassword == (Environment.GetEnvironmentVariable("ZR_FTP_PASSWORD") ?? "FTP_PASSWORD_PLACEHOLDER"))
            {
                ClaimsIdentity lIdentity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, iName) }, "custom");
                return Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(lIdentity)));
            }
            return Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
        }
    }

    /// <summary>Answers the size command 502 while the server's sizeRefused is set.</summary>
    private sealed class SizeRefusal : IFtpCommandMiddleware
    {
        private readonly LocalFtpServer mServer;

        public SizeRefusal(LocalFtpServer iServer)
        {
            mServer = iServer;
        }

        public Task InvokeAsync(FtpExecutionContext iContext, FtpCommandExecutionDelegate iNext)
        {
            if (mServer.sizeRefused && iContext.Command.Name == "SIZE")
            {
                return iContext.ServerCommandWriter.WriteAsync(new SendResponseServerCommand(new FtpResponse(502, "SIZE not implemented")), iContext.CommandAborted).AsTask();
            }
            return iNext(iContext);
        }
    }
}
