// Stand-in for the game's event server: HTTP on 127.0.0.1, PUT api/Event answers the current event, PATCH api/Event adds a contribution.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;

namespace EventServer
{
    /// <summary>
    /// Usage: EventServer [PORT]; the port is else ZR_EVENT_SERVER_PORT, else 5080. One event runs,
    /// from the defaults below; contributions are kept in memory while the program runs. GET / is
    /// answered 204, so reachability checks and the network time may point here too. Every answer
    /// carries a Date header.
    /// </summary>
    public static class Program
    {
        private const string PortVariable = "ZR_EVENT_SERVER_PORT";
        private const int DefaultPort = 5080;

        /// <summary>
        /// The Mobile Apps protocol version the API asks of each call, as ZUMO-API-VERSION 2.x.y.
        /// </summary>
        private const string ApiVersionHeader = "ZUMO-API-VERSION";

        private static readonly JsonSerializerOptions sJsonOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        // The current event: id, name, graphics link, type (0 coins, 1 distance, 2 obstacles
        // destroyed) and target.
        private const int EventId = 1;
        private const string EventName = "Zombie Marathon";
        private const string EventGraphicsLink = null;
        private const int EventType = 1;
        private const int EventTarget = 100000;

        private static int sAccumulated;
        private static readonly Dictionary<string, int> sContributions = new Dictionary<string, int>();

        public static int Main(string[] iArgs)
        {
            string portText = iArgs.Length > 0 ? iArgs[0] : Environment.GetEnvironmentVariable(PortVariable);
            int port = DefaultPort;
            if (portText != null && (!int.TryParse(portText, out port) || port < 1 || port > 65535))
            {
                Console.Error.WriteLine("Usage: EventServer [PORT]   (or set " + PortVariable + ")");
                return 2;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Event server listening on http://127.0.0.1:" + port + "/");
            Console.CancelKeyPress += (_sender, _args) => { _args.Cancel = true; listener.Stop(); };

            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    break;
                }
                // One request at a time, so the event's numbers need no lock.
                try
                {
                    Handle(context);
                }
                catch (Exception exception)
                {
                    // A client that went away mid-answer does not stop the server.
                    Console.Error.WriteLine("Answer failed: " + exception.Message);
                }
            }
            return 0;
        }

        private static void Handle(HttpListenerContext iContext)
        {
            HttpListenerRequest request = iContext.Request;
            int status;
            string body;
            try
            {
                status = Answer(request, out body);
            }
            catch (Exception exception) when (exception is JsonException || exception is IOException)
            {
                status = 400;
                body = Message("Bad request body: " + exception.Message);
            }

            HttpListenerResponse response = iContext.Response;
            response.StatusCode = status;
            response.Headers["Date"] = DateTime.UtcNow.ToString("r");
            if (status == 405)
            {
                response.Headers["Allow"] = "PUT, PATCH";
            }
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
            Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " -> " + status + (body != null ? " " + body : ""));
        }

        /// <summary>
        /// Returns the status code, with the JSON body (or null) in outBody.
        /// </summary>
        private static int Answer(HttpListenerRequest iRequest, out string outBody)
        {
            outBody = null;
            string path = iRequest.Url.AbsolutePath.Trim('/');
            if (path.Length == 0 && (iRequest.HttpMethod == "GET" || iRequest.HttpMethod == "HEAD"))
            {
                return 204;
            }
            if (!path.Equals("api/Event", StringComparison.OrdinalIgnoreCase))
            {
                outBody = Message("Not found: " + path);
                return 404;
            }
            string version = iRequest.Headers[ApiVersionHeader];
            if (version == null || !version.StartsWith("2."))
            {
                outBody = Message("This API needs the header " + ApiVersionHeader + ": 2.0.0");
                return 400;
            }

            if (iRequest.HttpMethod == "PUT")
            {
                EventRequest eventRequest = ReadBody<EventRequest>(iRequest);
                // A contributor without a key gets a new one; a key not seen before starts at 0.
                string key = string.IsNullOrEmpty(eventRequest.ContributorKey) ? Guid.NewGuid().ToString("N") : eventRequest.ContributorKey;
                if (!sContributions.ContainsKey(key))
                {
                    sContributions[key] = 0;
                }
                outBody = Packet(key);
                return 200;
            }

            if (iRequest.HttpMethod == "PATCH")
            {
                Contribution contribution = ReadBody<Contribution>(iRequest);
                if (string.IsNullOrEmpty(contribution.ContributorKey) || contribution.ContributionValue < 0)
                {
                    outBody = Message("A contribution needs a ContributorKey and a ContributionValue of 0 or more");
                    return 400;
                }
                if (contribution.EventId != EventId)
                {
                    outBody = Message("Event " + contribution.EventId + " is not running");
                    return 404;
                }
                int previous;
                sContributions.TryGetValue(contribution.ContributorKey, out previous);
                sContributions[contribution.ContributorKey] = previous + contribution.ContributionValue;
                sAccumulated += contribution.ContributionValue;
                outBody = Packet(contribution.ContributorKey);
                return 200;
            }

            outBody = Message("Method not allowed: " + iRequest.HttpMethod);
            return 405;
        }

        private static T ReadBody<T>(HttpListenerRequest iRequest) where T : new()
        {
            using (StreamReader reader = new StreamReader(iRequest.InputStream, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? new T() : JsonSerializer.Deserialize<T>(text, sJsonOptions) ?? new T();
            }
        }

        /// <summary>
        /// The current event as the contributor sees it (the game's EventDataPacket).
        /// </summary>
        private static string Packet(string iContributorKey)
        {
            return JsonSerializer.Serialize(new {
                EventId = EventId,
                EventName = EventName,
                EventGraphicsLink = EventGraphicsLink,
                Type = EventType,
                ValueTarget = EventTarget,
                ValueAccammulated = sAccumulated,
                ContributorKey = iContributorKey,
                ContributorValue = sContributions[iContributorKey]
            });
        }

        private static string Message(string iText)
        {
            return JsonSerializer.Serialize(new { message = iText });
        }

        private class EventRequest
        {
            public int EventId { get; set; }
            public string ContributorKey { get; set; }
        }

        private class Contribution
        {
            public int EventId { get; set; }
            public string ContributorKey { get; set; }
            public int ContributionValue { get; set; }
        }
    }
}
