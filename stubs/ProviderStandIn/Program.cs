// STAND-IN, NOT A PROVIDER: one small local program that replaces every provider server the
// service talks to (Mailgun, the SMS and WhatsApp gateways, push services, Microsoft sign-in and
// Graph, SMTP), which can't be reached from here. It delivers nothing: it records what it gets.
using System.Buffers;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using SmtpServer;
using SmtpServer.ComponentModel;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace ProviderStandIn
{
    /// <summary>
    /// HTTP on 127.0.0.1 (--port, default 5080): any method and path; each request goes as one JSON
    /// line into {outbox}/requests.jsonl and is answered 200 with a fresh id, unless, like Mailgun,
    /// a /messages form has a "to" field with no e-mail address (400). SMTP on 127.0.0.1
    /// (--smtp-port, default 2525): each message is saved as {outbox}/{id}.eml.
    /// </summary>
    public static class Program
    {
        static string outbox;
        static readonly object fileLock = new object();

        public static async Task Main(string[] args)
        {
            int port = int.Parse(Argument(args, "--port", "5080"));
            int smtpPort = int.Parse(Argument(args, "--smtp-port", "2525"));
            outbox = Path.GetFullPath(Argument(args, "--outbox", Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "outbox")));
            Directory.CreateDirectory(outbox);

            var options = new SmtpServerOptionsBuilder().ServerName("localhost").Endpoint(builder => builder.Endpoint(new IPEndPoint(IPAddress.Loopback, smtpPort))).Build();
            var serviceProvider = new SmtpServer.ComponentModel.ServiceProvider();
            serviceProvider.Add(new EmlStore());
            Task smtp = new SmtpServer.SmtpServer(options, serviceProvider).StartAsync(CancellationToken.None);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Console.WriteLine("Provider stand-in: HTTP 127.0.0.1:" + port + ", SMTP 127.0.0.1:" + smtpPort + ", outbox " + outbox);
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        }

        static string Argument(string[] args, string name, string fallback)
        {
            int index = Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
        }

        static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var headers = request.Headers.AllKeys.ToDictionary(key => key, key => request.Headers[key]);
            string line = JsonSerializer.Serialize(new { time = DateTime.UtcNow, method = request.HttpMethod, path = request.Url.AbsolutePath, query = request.Url.Query, headers, body });
            lock (fileLock)
            {
                File.AppendAllText(Path.Combine(outbox, "requests.jsonl"), line + "\n");
            }

            bool refused = false;
            if (request.Url.AbsolutePath.EndsWith("/messages"))
            {
                List<string> to = FormValues(body, request.ContentType ?? "", "to");
                refused = to.Count > 0 && !to.Any(value => value.Contains('@'));
            }
            object answer = refused
                ? new { message = "'to' parameter is not a valid address. please check documentation" }
                : new { id = Guid.NewGuid().ToString(), result = true, message = "Queued. Thank you.", access_token = Guid.NewGuid().ToString("N") };
            byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
            context.Response.StatusCode = refused ? 400 : 200;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        static List<string> FormValues(string body, string contentType, string name)
        {
            if (contentType.StartsWith("multipart/form-data"))
            {
                return Regex.Matches(body, "name=\"?" + name + "\"?\r\n(?:[^\r\n]+\r\n)*\r\n([^\r]*)\r\n").Select(match => match.Groups[1].Value).ToList();
            }
            return body.Split('&').Select(pair => pair.Split('=', 2)).Where(pair => pair.Length == 2 && WebUtility.UrlDecode(pair[0]) == name).Select(pair => WebUtility.UrlDecode(pair[1])).ToList();
        }

        /// <summary>
        /// Saves each SMTP message as an .eml file in the outbox.
        /// </summary>
        class EmlStore : MessageStore
        {
            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                await File.WriteAllBytesAsync(Path.Combine(outbox, Guid.NewGuid().ToString("N") + ".eml"), buffer.ToArray(), cancellationToken);
                return SmtpResponse.Ok;
            }
        }
    }
}
