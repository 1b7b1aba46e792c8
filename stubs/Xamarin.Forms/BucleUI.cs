// Stand-in for the phone's main loop under Xamarin.Forms (not served here): one UI thread with its own
// synchronization context, so that BeginInvokeOnMainThread, StartTimer and the pages' awaits all come back
// to it. The thread that pumps it (the phone stand-in, or a test) is the UI thread.
using System.Collections.Concurrent;

namespace Xamarin.Forms
{
    public static class BucleUI
    {
        sealed class Contexto : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Encolar(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref pendientes);
            public override void OperationCompleted() => Interlocked.Decrement(ref pendientes);
            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class Temporizacion
        {
            public DateTime Vence;
            public TimeSpan Intervalo;
            public Func<bool> Accion;
        }

        static readonly Contexto contexto = new Contexto();
        static readonly ConcurrentQueue<Action> cola = new ConcurrentQueue<Action>();
        static readonly List<Temporizacion> temporizadores = new List<Temporizacion>();
        static readonly SemaphoreSlim señal = new SemaphoreSlim(0);
        static int pendientes;

        // Exceptions the pages let escape (on a phone they would close the app).
        public static List<Exception> Errores { get; } = new List<Exception>();

        // The thread that pumps the loop, as the phone's main thread; alerts can only be shown from it.
        internal static bool EnHiloUI => SynchronizationContext.Current == contexto;

        public static void Encolar(Action accion)
        {
            cola.Enqueue(accion);
            señal.Release();
        }

        public static void Temporizador(TimeSpan intervalo, Func<bool> accion)
        {
            lock (temporizadores) temporizadores.Add(new Temporizacion { Vence = DateTime.UtcNow + intervalo, Intervalo = intervalo, Accion = accion });
            señal.Release();
        }

        // Runs the action on the UI thread, then lets what it started finish.
        public static void Ejecutar(Action accion)
        {
            Encolar(accion);
            Asentar();
        }

        // Pumps until nothing is queued and no async handler is running, or all that runs waits for the user.
        public static void Asentar() => Bombear(TimeSpan.FromSeconds(20), true);

        // Pumps for that long, timers included, as time passes on the phone.
        public static void Esperar(TimeSpan duracion) => Bombear(duracion, false);

        static void Bombear(TimeSpan maximo, bool hastaQuieto)
        {
            var anterior = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(contexto);
            var fin = DateTime.UtcNow + maximo;
            var quietoDesde = DateTime.UtcNow;
            try
            {
                while (DateTime.UtcNow < fin)
                {
                    bool trabajo = false;
                    while (cola.TryDequeue(out var accion)) { Correr(accion); trabajo = true; }
                    if (trabajo) quietoDesde = DateTime.UtcNow;
                    CorrerTemporizadores();
                    var quieto = DateTime.UtcNow - quietoDesde;
                    if (hastaQuieto && quieto.TotalMilliseconds >= (pendientes <= 0 ? 150 : Pantalla.Alertas.Count > 0 ? 400 : double.MaxValue)) break;
                    señal.Wait(20);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(anterior);
            }
        }

        static void CorrerTemporizadores()
        {
            List<Temporizacion> vencidos;
            lock (temporizadores) vencidos = temporizadores.Where(t => t.Vence <= DateTime.UtcNow).ToList();
            foreach (var t in vencidos)
            {
                bool seguir = false;
                Correr(() => seguir = t.Accion());
                lock (temporizadores)
                {
                    if (seguir) t.Vence = DateTime.UtcNow + t.Intervalo;
                    else temporizadores.Remove(t);
                }
            }
        }

        static void Correr(Action accion)
        {
            try { accion(); }
            catch (Exception e) { Errores.Add(e); }
        }

        // A new start, as when the app process is started again: nothing queued, timed or shown.
        public static void Reiniciar()
        {
            cola.Clear();
            lock (temporizadores) temporizadores.Clear();
            pendientes = 0;
            Errores.Clear();
            Pantalla.Reiniciar();
            Rg.Plugins.Popup.Services.PopupNavigation.Reiniciar();
        }
    }
}
