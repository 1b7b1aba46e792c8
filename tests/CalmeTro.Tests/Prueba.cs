using System.Net;
using System.Net.Sockets;
using CalmeTro.Phone;
using CalmeTro.Server;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalmeTro.Tests
{
    // Each test starts the app from the phone's launcher and drives it with a user's commands, against the
    // backend stand-in started once, in this process, on a free port that the app's setting points to.
    public abstract class Prueba
    {
        /// <summary>
        /// Set in the static constructor before the first test runs; every test class shares it.
        /// </summary>
        protected static readonly string Url;
        static readonly HttpClient cliente = new HttpClient();
        static int usuarios;

        static Prueba()
        {
            // Port 0 lets the system choose a free port. The listener is stopped before
            // Servidor.Iniciar binds it.
            var puerto = new TcpListener(IPAddress.Loopback, 0);
            puerto.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)puerto.LocalEndpoint).Port + "/";
            puerto.Stop();
            // Set before any app starts so that the app's setting picks up this address.
            Environment.SetEnvironmentVariable("CALMETRO_API_URL", Url);
            Servidor.Iniciar(Url);
        }

        protected readonly Telefono Telefono = new Telefono();
        protected string Pantalla;

        protected string Hacer(params string[] ordenes)
        {
            // Only the screen after the last command is kept.
            foreach (var orden in ordenes) Pantalla = Telefono.Ejecutar(orden);
            return Pantalla;
        }

        // The commands with the backend out of reach (nothing listens on port 1), then its address back.
        protected string SinServidor(params string[] ordenes)
        {
            // App.URL is static; the finally restores it even when a command throws, so later
            // tests reach the backend.
            var url = App.URL;
            try
            {
                App.URL = "http://127.0.0.1:1/";
                return Hacer(ordenes);
            }
            finally { App.URL = url; }
        }

        protected static JObject Api(string ruta, object cuerpo)
        {
            var respuesta = cliente.PostAsync(Url + "UsuarioFinal/api/" + ruta, new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(cuerpo))).Result;
            return JObject.Parse(respuesta.Content.ReadAsStringAsync().Result);
        }

        // A user registered at the backend (what Registro does), for the tests that start past registering.
        protected static string NuevoUsuario(string estado = "JALISCO", string municipio = "GUADALAJARA")
        {
            // The counter is never reset, so each user is new to the backend, which runs for the
            // whole process.
            var correo = "usuario" + Interlocked.Increment(ref usuarios) + "@correo.mx";
            Api("Users/setUser", new { Body = new { Nombre = "ANA", Apellidos = "LOPEZ", Email = correo, Password = "clave1", Estado = estado, Municipio = municipio } });
            return correo;
        }

        protected static long IdDe(string correo, string clave = "clave1")
            => (long)Api("Users/login", new { Body = new { Email = correo, Password = clave } })["ResponseBody"][0]["Id_usuariof"];

        // What only a test does: the card gateway confirms the payment whose reference the screen shows.
        protected JObject ConfirmarPago()
            => Api("Pagos/Confirmar", new { Referencia = System.Text.RegularExpressions.Regex.Match(Pantalla, @"Referencia=(\w+)").Groups[1].Value });

        // Launches the app and logs in from Registro's "Iniciar Sesión", as a registered user does.
        protected string Entrar(string correo, string clave = "clave1")
        {
            // Restarts the app each time, dropping whatever page was open.
            Telefono.Encender();
            return Hacer("tap Iniciar Sesión", "type txtEmail " + correo, "type txtPassword " + clave, "tap btnLogin");
        }
    }
}
