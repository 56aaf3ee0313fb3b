/*
 * Starts python3 with module arguments built for a free loopback port and keeps its output
 * drained. It then blocks until the port accepts a TCP connection, trying 100 times 100 ms apart,
 * about ten seconds. Dispose kills the process if it is still running and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Nexo_Import_Towarow_XLS.Testy
{
    /// <summary>
    /// Serwer z pakietów Debiana (moduł Pythona) uruchomiony na 127.0.0.1 na wolnym porcie
    /// na czas testu.
    /// </summary>
    internal sealed class SerwerPythona : IDisposable
    {
        private readonly Process proces;
        public int Port { get; }

        public SerwerPythona(Func<int, string> argumenty)
        {
            // Port 0 makes the system pick a free port, and the listener is stopped at once so the
            // server can bind that port.
            var nasluch = new TcpListener(IPAddress.Loopback, 0);
            nasluch.Start();
            Port = ((IPEndPoint)nasluch.LocalEndpoint).Port;
            nasluch.Stop();

            proces = Process.Start(new ProcessStartInfo("/usr/bin/python3", argumenty(Port)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Empty handlers with asynchronous reads keep the redirected pipes drained, so a
            // server that writes a lot never stalls on a full buffer.
            proces.OutputDataReceived += (s, e) => { };
            proces.ErrorDataReceived += (s, e) => { };
            proces.BeginOutputReadLine();
            proces.BeginErrorReadLine();
            for (int proba = 0; proba < 100; proba++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // On timeout the process is killed before throwing, so a failed start leaves no server
            // running.
            Dispose();
            throw new InvalidOperationException("Serwer testowy nie wystartował: python3 " + argumenty(Port));
        }

        public void Dispose()
        {
            if (!proces.HasExited)
                proces.Kill();
            proces.WaitForExit();
        }
    }
}
