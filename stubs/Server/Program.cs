// Stand-in for CalmeTro's backend (the real one cannot be had here): starts the
// server on --urls, else CALMETRO_API_URL, else http://127.0.0.1:5080/, and waits.
using System.Runtime.InteropServices;

string url = Environment.GetEnvironmentVariable("CALMETRO_API_URL");
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
    else if (args[i].StartsWith("--urls=")) url = args[i].Substring("--urls=".Length);
}
if (string.IsNullOrWhiteSpace(url)) url = "http://127.0.0.1:5080/";

var app = CalmeTro.Server.Servidor.Iniciar(url);
Action<PosixSignalContext> detener = c => { c.Cancel = true; app.Lifetime.StopApplication(); };
using var alInterrumpir = PosixSignalRegistration.Create(PosixSignal.SIGINT, detener);
using var alTerminar = PosixSignalRegistration.Create(PosixSignal.SIGTERM, detener);
Console.WriteLine("Servidor sustituto de CalmeTro escuchando en " + string.Join(", ", app.Urls) + " (Ctrl+C para detener)");
await app.WaitForShutdownAsync();
Console.WriteLine("Servidor detenido");
