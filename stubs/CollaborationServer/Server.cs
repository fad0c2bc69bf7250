// Stand-in for the maker's collaboration server: the classic SignalR 2 transport (negotiate, server-sent events, start, send, abort) on Kestrel.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CollaborationServer
{
    /// <summary>A client's connection: its queue of hub calls to push, and its user in a session once it has joined.</summary>
    public class Connection
    {
        public readonly Channel<string> Pushes = Channel.CreateUnbounded<string>();
        public MppHub.Session Session;
        public int UserId = -1;
        public CancellationTokenSource Aborted = new CancellationTokenSource();

        /// <summary>Calls a client method of the hub on this connection.</summary>
        public void Push(string method, params object[] args)
        {
            Pushes.Writer.TryWrite(JsonConvert.SerializeObject(new { H = "mppHub", M = method, A = args }));
        }
    }

    /// <summary>
    /// The server: listens on localhost, keeps the connections by token and hands each hub call to the hub.
    /// Run as: dotnet run --project stubs/CollaborationServer -- &lt;port&gt; &lt;folder&gt;
    /// </summary>
    public class Server
    {
        readonly ConcurrentDictionary<string, Connection> mConnections = new ConcurrentDictionary<string, Connection>();
        readonly MppHub mHub;
        WebApplication mApp;
        /// <summary>The address the client's setting takes (ends before /signalr).</summary>
        public string Url;

        Server(string folder)
        {
            mHub = new MppHub(folder);
        }

        public static int Main(string[] args)
        {
            Server server = Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Listening on " + server.Url);
            server.mApp.WaitForShutdown();
            return 0;
        }

        /// <summary>Starts a server over the folder of projects on the port (0: a free one) of localhost.</summary>
        public static Server Start(int port, string folder)
        {
            Server server = new Server(folder);
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            WebApplication app = builder.Build();
            app.MapGet("/signalr/negotiate", server.Negotiate);
            app.MapGet("/signalr/connect", server.Connect);
            app.MapGet("/signalr/start", () => Results.Text("{\"Response\":\"started\"}", "application/json"));
            app.MapPost("/signalr/send", (Func<HttpContext, Task<IResult>>)server.Send);
            app.MapPost("/signalr/abort", (HttpContext context) => server.Abort(context));
            app.StartAsync().Wait();
            server.mApp = app;
            server.Url = app.Urls.First();
            return server;
        }

        public void Stop()
        {
            mApp.StopAsync().Wait();
            mApp.DisposeAsync().AsTask().Wait();
        }

        IResult Negotiate()
        {
            string token = Guid.NewGuid().ToString("N");
            mConnections[token] = new Connection();
            return Results.Text(JsonConvert.SerializeObject(new
            {
                Url = "/signalr", ConnectionToken = token, ConnectionId = token, KeepAliveTimeout = 20.0, DisconnectTimeout = 30.0,
                ConnectionTimeout = 110.0, TryWebSockets = false, ProtocolVersion = "2.1", TransportConnectTimeout = 5.0, LongPollDelay = 0.0
            }), "application/json");
        }

        /// <summary>The server-sent events stream of a connection: the init message, then its pushes, a keep-alive every 5 s.</summary>
        async Task Connect(HttpContext context)
        {
            Connection connection;
            if (context.Request.Query["transport"] != "serverSentEvents" || !mConnections.TryGetValue(context.Request.Query["connectionToken"], out connection))
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.ContentType = "text/event-stream";
            int cursor = 0;
            await context.Response.WriteAsync("data: initialized\n\ndata: {\"C\":\"0\",\"S\":1,\"M\":[]}\n\n");
            await context.Response.Body.FlushAsync();
            using (CancellationTokenSource closed = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, connection.Aborted.Token))
            {
                try
                {
                    while (true)
                    {
                        using (CancellationTokenSource wait = CancellationTokenSource.CreateLinkedTokenSource(closed.Token))
                        {
                            wait.CancelAfter(5000);
                            string text = "{}";
                            try
                            {
                                string message = await connection.Pushes.Reader.ReadAsync(wait.Token);
                                text = "{\"C\":\"" + ++cursor + "\",\"M\":[" + message + "]}";
                            }
                            catch (OperationCanceledException) when (!closed.IsCancellationRequested)
                            {
                            }
                            await context.Response.WriteAsync("data: " + text + "\n\n", closed.Token);
                            await context.Response.Body.FlushAsync(closed.Token);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
            Leave(context);
        }

        /// <summary>A hub call: {"I","H","M","A"} in the form's data; the answer {"I","R"} or {"I","E"} in the response.</summary>
        async Task<IResult> Send(HttpContext context)
        {
            Connection connection;
            if (!mConnections.TryGetValue(context.Request.Query["connectionToken"], out connection))
                return Results.NotFound();
            // the client sends the form with no content type
            string form = await new StreamReader(context.Request.Body).ReadToEndAsync();
            JObject call = JObject.Parse(QueryHelpers.ParseQuery(form)["data"]);
            string id = (string)call["I"];
            try
            {
                MethodInfo method = typeof(MppHub).GetMethod((string)call["M"], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                ParameterInfo[] parameters = method.GetParameters();
                JArray args = (JArray)call["A"];
                object[] values = new object[parameters.Length];
                values[0] = connection;
                for (int i = 1; i < parameters.Length; i++)
                    values[i] = args[i - 1].ToObject(parameters[i].ParameterType);
                object result = method.Invoke(mHub, values);
                return Results.Text(JsonConvert.SerializeObject(new { I = id, R = result }), "application/json");
            }
            catch (Exception e)
            {
                return Results.Text(JsonConvert.SerializeObject(new { I = id, E = (e.InnerException ?? e).Message }), "application/json");
            }
        }

        IResult Abort(HttpContext context)
        {
            Leave(context);
            return Results.Ok();
        }

        /// <summary>The connection ends: its user leaves the session.</summary>
        void Leave(HttpContext context)
        {
            Connection connection;
            if (mConnections.TryRemove(context.Request.Query["connectionToken"], out connection))
            {
                connection.Aborted.Cancel();
                mHub.Leave(connection);
            }
        }
    }
}
