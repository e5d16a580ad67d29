using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Uploads error-log text to an FTP server, one file per call, inside a per-day folder under a
/// fixed root folder.
/// </summary>
public class FTPReporter
{
    #region Constants

    private static readonly string FTPAddress = Environment.GetEnvironmentVariable("ZR_FTP_ADDRESS") ?? @"ftp://203.0.113.7";
    private static readonly string CredentialsLogin = Environment.GetEnvironmentVariable("ZR_FTP_LOGIN") ?? "FTP_LOGIN_PLACEHOLDER";
    private static readonly string CredentialsPass = Environment.GetEnvironmentVariable("ZR_FTP_PASSWORD") ?? "FTP_PASSWORD_PLACEHOLDER";
    private const string ZRLogsFolder = "/ZR2ErrorLogs/";

    #endregion

    #region Variables
    /// <summary>
    /// Holds only the most recently started upload thread; an earlier thread is not stopped or
    /// joined when a new one starts.
    /// </summary>
    private static Thread m_Thread;
    #endregion

    #region Logic

    /// <summary>
    /// Runs the upload on a new thread so the caller does not block on network round trips; any
    /// exception stays on that thread.
    /// </summary>
    public static void UploadErrorLogAsync(string iText)
    {
        m_Thread = new Thread(() => { UploadErrorLog(iText); });

        m_Thread.Start();
    }

    /// <summary>
    /// Order matters: the root folder must exist before today's folder can be made inside it, and
    /// both before the file upload.
    /// </summary>
    public static void UploadErrorLog(string iText)
    {
        bool lFolderExists = FolderExists(ZRLogsFolder);
        if (!lFolderExists)
        {
            // Then need to create the folder.
            CreateFolder(ZRLogsFolder.TrimEnd('/'));
        }

        // There should now be a folder containing all the error logs.
        string lTodaysFolder = ZRLogsFolder + GetTodaysFolderName() + "/";
        lFolderExists = FolderExists(lTodaysFolder);
        if (!lFolderExists)
        {
            // Create a new folder for today's folder.
            CreateFolder(lTodaysFolder.TrimEnd('/'));
        }

        // There should now exist a folder for today's error log.
        string lNewFilePath = lTodaysFolder + GetLogFileName();
        // Ensure we are not overriding any files.
        string lActualFilePath = lNewFilePath;
        int lFileCount = 0;
        // Each probe is a separate FTP request, so n existing logs for the same minute cost n
        // extra round trips.
        while (FileExists(lActualFilePath))
        {
            lFileCount++;
            // Example: "Error Log on ... PM.txt" taken twice becomes "Error Log on ... PM
            // (2).txt".
            lActualFilePath = lNewFilePath.Replace(".txt", string.Empty) + " (" + lFileCount + ").txt";
        }

        CreateTextFile(lActualFilePath, iText);
    }

    /// <summary>
    /// Returns a name for C# error log method.
    /// </summary>
    private static string GetLogFileName()
    {
        // Minute resolution, so two logs in the same minute collide and rely on the
        // numbered-suffix loop above.
        return $"{"Error Log"} on {DateTime.Now:ddd dd.MM.yyy 'At' HH:mm tt}.txt";
    }

    /// <summary>
    /// Returns the name of the folder for all of today's error logs.
    /// </summary>
    private static string GetTodaysFolderName()
    {
        // Day-level name, so all logs of one local calendar day share a folder.
        return $"{"Error Logs"} on {DateTime.Now:ddd dd.MM.yyy}";
    }

    /// <summary>
    /// Any WebException counts as missing, including timeouts or login failures, which then leads
    /// to a create attempt.
    /// </summary>
    private static bool FolderExists(string iDirectory)
    {
        bool lResult;
        FtpWebRequest lRequest = GetRequest(WebRequestMethods.Ftp.ListDirectory, iDirectory);

        try
        {
            using (lRequest.GetResponse())
            {
                lResult = true;
            }
        }
        catch (WebException)
        {
            // Web exception is thrown if the folder does not exist.
            lResult = false;
        }

        return lResult;
    }

    private static bool FileExists(string iPath)
    {
        // A GetFileSize request succeeds only if the file exists, so it is used as an existence
        // probe.
        FtpWebRequest lRequest = GetRequest(WebRequestMethods.Ftp.GetFileSize, iPath);

        try
        {
            lRequest.GetResponse().Close();
        }
        catch (WebException lException)
        {
            FtpWebResponse lResponse = (FtpWebResponse) lException.Response;
            // Only status 550 means absent; any other failure (a refused command or login, or no
            // answer at all) is thrown on, as a failed create or upload is.
            if (lResponse != null && lResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
            {
                // status code 550 (ActionNotTakenFileUnavailable) - the requested file could not be found.
                return false;
            }
            throw;
        }

        return true;
    }

    private static void CreateFolder(string iDirectory)
    {
        try
        {
            FtpWebRequest lRequest = GetRequest(WebRequestMethods.Ftp.MakeDirectory, iDirectory);

            using (FtpWebResponse lResponse = (FtpWebResponse) lRequest.GetResponse())
            {
                Console.WriteLine(lResponse.StatusCode);
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    private static void CreateTextFile(string iFilePath, string iText)
    {
        try
        {
            FtpWebRequest lRequest = GetRequest(WebRequestMethods.Ftp.UploadFile, iFilePath);
            // Content length is the UTF-8 byte count, not the character count, so it matches the
            // bytes written below.
            lRequest.ContentLength = Encoding.UTF8.GetByteCount(iText);

            using (Stream lStream = lRequest.GetRequestStream())
            {
                byte[] lBytes = Encoding.UTF8.GetBytes(iText);
                lStream.Write(lBytes, 0, lBytes.Length);
                lStream.Close();
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    private static FtpWebRequest GetRequest(string iMethod, string iPath = null)
    {
        FtpWebRequest lRequest = (FtpWebRequest) WebRequest.Create(FTPAddress + (!string.IsNullOrEmpty(iPath) ? iPath : string.Empty));
        lRequest.Credentials = new NetworkCredential(CredentialsLogin, CredentialsPass);

        lRequest.Method = iMethod;
        // Each request gives up after 3000 ms.
        lRequest.Timeout = 3000;
        return lRequest;
    }
    #endregion
}
