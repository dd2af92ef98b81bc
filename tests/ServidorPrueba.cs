using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KBpPsindBD;

namespace KBpPsindBD.Tests
{
    // Starts the stand-in application server (stubs/AppServer) as a process on a free port of 127.0.0.1.
    internal sealed class ServidorPrueba : IDisposable
    {
        /// <summary>
        /// Output lines are added on the output-reading thread and read by Esperar, so every access
        /// to the list happens under its lock.
        /// </summary>
        private readonly List<string> lineas = new List<string>();
        private Process proceso;

        public string Puerto { get; private set; }

        public ServidorPrueba()
        {
            // Port 0 lets the system pick a free loopback port, and the listener is stopped at
            // once so the server can bind that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Puerto = ((IPEndPoint)libre.LocalEndpoint).Port.ToString();
            libre.Stop();
            Iniciar();
        }

        private void Iniciar()
        {
            lock (lineas)
            {
                // Clearing the list stops Esperar, after a restart, from matching the "Escuchando"
                // line of the killed process.
                lineas.Clear();
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppServer.exe");
            // Standard input is redirected so the server's read loop waits on this pipe and keeps
            // running until the process is killed.
            proceso = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + Puerto)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                }
            };
            proceso.OutputDataReceived += (s, e) =>
            {
                lock (lineas)
                {
                    lineas.Add(e.Data);
                }
            };
            proceso.Start();
            proceso.BeginOutputReadLine();
            Esperar("Escuchando");
        }

        // Kills the process hard, as a fallen server, and starts a new one on the same port.
        public void Reiniciar()
        {
            Dispose();
            Iniciar();
        }

        public void Esperar(string linea)
        {
            // Polls up to 100 times, 100 ms apart, so it waits about 10 seconds before timing out;
            // a null line marks the end of output and is skipped.
            for (int i = 0; i < 100; i++)
            {
                lock (lineas)
                {
                    if (lineas.Any(l => l != null && l.Contains(linea)))
                    {
                        return;
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("El servidor no imprimió: " + linea);
        }

        public KBpPsind Conectar(string clave = "secreto")
        {
            var kbp = new KBpPsind();
            kbp.Set_Appserver("localhost", Puerto);
            object datosOut;
            string error;
            // The login result is ignored and the user is always "ana", so Conectar("") returns a
            // client whose login was refused.
            kbp.ProgramLogin(new object[] { "ana", clave }, out datosOut, out error);
            return kbp;
        }

        public void Dispose()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }
    }
}
