// Stand-in for the app's web server, written for this project: HTTP on 127.0.0.1 at the port that
// Utils.server names (the PLAYER_SERVER_PORT setting). The licence calls (login, release) always
// refuse, with the error reply the app understands; every other address is a file of its folder
// (the PLAYER_SERVER_FILES setting, default the files/ folder beside the player).
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Server
{
    public sealed class StandInServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public string Folder { get; }

        public StandInServer(int port, string folder)
        {
            Folder = Path.GetFullPath(folder);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The server of the settings: PLAYER_SERVER_PORT (8765) and PLAYER_SERVER_FILES.</summary>
        public static StandInServer FromSettings()
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("PLAYER_SERVER_PORT") ?? "8765");
            string folder = Environment.GetEnvironmentVariable("PLAYER_SERVER_FILES") ?? Path.Combine(AppContext.BaseDirectory, "ServerFiles");
            return new StandInServer(port, folder);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Console.Error.WriteLine("[server] " + e.Message); }
                finally { context.Response.Close(); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            switch (path)
            {
                case "login":
                    Write(context, 200, "error;no result");
                    return;
                case "release":
                    Write(context, 200, "error;code not released");
                    return;
            }
            string file = Path.GetFullPath(Path.Combine(Folder, path));
            if (!file.StartsWith(Folder + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                Write(context, 404, "Not found");
                return;
            }
            var bytes = File.ReadAllBytes(file);
            context.Response.StatusCode = 200;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static void Write(HttpListenerContext context, int status, string text)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose() { listener.Close(); }
    }
}
