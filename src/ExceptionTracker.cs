/*
 * Collects Unity error and exception log messages and uploads them together. OnEnable registers
 * HandleLog as Unity's log callback. HandleLog queues a formatted entry for the Error and
 * Exception types only. On the next Update with queued entries, the code builds a header with the
 * first IPv4 address of this host, or a note that none was found, plus the real time since
 * startup. It then joins the entries after that header, passes the text to
 * FTPReporter.UploadErrorLogAsync and clears the list.
 */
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
    /// Capacity 3 is only the starting size, and the list grows with each queued entry until Update
    /// empties it.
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
        if (this.mMessageList.Count == 0)
        {
            return;
        }
        string header = string.Empty;
        IPAddress ipaddress = this.LocalIPAddress();
        if (ipaddress != null)
        {
            header = header + "Recived from IP: " + ipaddress.ToString() + "\n";
        }
        else
        {
            header += "Unable to determine IP.\n";
        }
        header = header + "Time since startup: " + Time.realtimeSinceStartup + "\n";
        header += "\n";
        // The header seeds Aggregate, so entries follow it in the order they were logged.
        string exceptionMessage = (from item in this.mMessageList
                                   select item).Aggregate(header, (string _current, string item) => _current + item);
        FTPReporter.UploadErrorLogAsync(exceptionMessage);
        // Clearing after the upload call sends each entry at most once, and an empty list makes
        // later frames return early.
        this.mMessageList.Clear();
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            string message = type.ToString() + "\n";
            message = message + logString + "\n" + stackTrace + "\n\n";
            this.mMessageList.Add(message);
        }
    }

    private IPAddress LocalIPAddress()
    {
        // With no network available, DNS is not queried at all.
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
        // Only IPv4 addresses count, and the first one listed wins. With none, FirstOrDefault
        // gives null, which leads to the "Unable to determine IP" header.
        return (from ip in hostEntry.AddressList
                where ip.AddressFamily == AddressFamily.InterNetwork
                select ip).FirstOrDefault<IPAddress>();
    }
}
