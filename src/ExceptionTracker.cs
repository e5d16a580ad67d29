using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ExceptionTracker : MonoBehaviour
{
    /// <summary>
    /// Filled by the log callback and emptied on the next Update.
    /// </summary>
    private readonly List<string> mMessageList = new List<string>(3);

    public ExceptionTracker()
    {
    }

    public void OnEnable()
    {
        Application.RegisterLogCallback(new Application.LogCallback(this.HandleLog));
    }

    public void Update()
    {
        // Frames without new errors upload nothing.
        if (this.mMessageList.Count == 0)
        {
            return;
        }
        string text = string.Empty;
        IPAddress ipaddress = this.LocalIPAddress();
        if (ipaddress != null)
        {
            text = text + "Recived from IP: " + ipaddress.ToString() + "\n";
        }
        else
        {
            text += "Unable to determine IP.\n";
        }
        string str = text;
        text = str + "Time since startup: " + Time.realtimeSinceStartup + "\n";
        text += "\n";
        // Header first, then every queued message in arrival order, sent as one upload.
        string exceptionMessage = (from item in this.mMessageList
                                   select item).Aggregate(text, (string _current, string item) => _current + item);
        FTPReporter.UploadErrorLogAsync(exceptionMessage);
        // Cleared after the upload request, so each message is sent once.
        this.mMessageList.Clear();
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Only errors and exceptions are queued; warnings and plain logs are dropped.
        if (type == LogType.Exception || type == LogType.Error)
        {
            string text = type.ToString() + "\n";
            string str = text;
            text = str + logString + "\n" + stackTrace + "\n\n";
            this.mMessageList.Add(text);
        }
    }

    private IPAddress LocalIPAddress()
    {
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            return null;
        }
        IPHostEntry hostEntry;
        try
        {
            hostEntry = Dns.GetHostEntry(Dns.GetHostName());
        }
        catch (SocketException)
        {
            // This host's name does not resolve: the report goes without an IP.
            return null;
        }
        // First IPv4 address of this host, or null if it has none.
        return (from ip in hostEntry.AddressList
                where ip.AddressFamily == AddressFamily.InterNetwork
                select ip).FirstOrDefault<IPAddress>();
    }
}
