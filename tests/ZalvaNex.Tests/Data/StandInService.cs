using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZalvaNex.Tests.Data
{
    /// <summary>
    /// Runs stubs/LotteryService (referenced by the tests project, so its dll is in the output
    /// folder) on a free 127.0.0.1 port over a draws file and a users file in a temp folder.
    /// </summary>
    sealed class StandInService : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _requests = new List<string>();

        public string Folder { get; private set; }
        public string DrawsPath { get { return Path.Combine(Folder, "draws.txt"); } }
        public string BaseUrl { get; private set; }

        public StandInService(string draws, string users)
        {
            Folder = Path.Combine(Path.GetTempPath(), "ZalvaNexService_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.WriteAllText(DrawsPath, draws);
            File.WriteAllText(Path.Combine(Folder, "users.txt"), users);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = "http://127.0.0.1:" + port;

            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "LotteryService.dll"), "--port", port.ToString(), "--draws", DrawsPath, "--users", Path.Combine(Folder, "users.txt") })
                info.ArgumentList.Add(arg);
            var listening = new ManualResetEventSlim();
            _process = new Process { StartInfo = info };
            _process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                if (e.Data.StartsWith("listening")) listening.Set();
                lock (_requests) _requests.Add(e.Data);
            };
            _process.Start();
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
            {
                Dispose();
                throw new TimeoutException("LotteryService did not start");
            }
        }

        /// <summary>
        /// The lines the service printed, one "GET url" per request.
        /// </summary>
        public string[] Output
        {
            get { lock (_requests) return _requests.ToArray(); }
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Stands in for the UI thread's context: the web client posts its completion here, and it
    /// runs on a foreground thread (the data manager raises its change event directly there);
    /// what it throws at the first WPF step is kept.
    /// </summary>
    sealed class ForegroundContext : SynchronizationContext
    {
        public readonly List<Exception> Errors = new List<Exception>();

        public override void Post(SendOrPostCallback d, object state)
        {
            new Thread(() =>
            {
                try { d(state); }
                catch (Exception ex) { lock (Errors) Errors.Add(ex); }
            }).Start();
        }

        /// <summary>
        /// Starts the call with this context current and waits until it succeeds or throws.
        /// </summary>
        public static (ObjectResult Result, Exception Error) Run(Action<Action<ObjectResult>> call)
        {
            var context = new ForegroundContext();
            ObjectResult result = null;
            SynchronizationContext old = Current;
            SetSynchronizationContext(context);
            try { call(r => result = r); }
            finally { SetSynchronizationContext(old); }
            Func<Exception> error = () => { lock (context.Errors) return context.Errors.Count == 0 ? null : context.Errors[0]; };
            if (!SpinWait.SpinUntil(() => error() != null || (result != null && result.Result == 1), TimeSpan.FromSeconds(30)))
                throw new TimeoutException("no reply: " + (result == null ? "" : result.Remarks));
            return (result, error());
        }
    }
}
