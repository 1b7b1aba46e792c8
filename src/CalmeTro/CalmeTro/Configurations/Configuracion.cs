using System;

namespace CalmeTro.Configurations
{
    /// <summary>
    /// Servidor y puerto del backend, tomados de App.URL.
    /// </summary>
    public static class Connection
    {
        public static string ServerIp => new Uri(App.URL).Host;
        public static int Port => new Uri(App.URL).Port;
    }

    /// <summary>
    /// Configuración de la aplicación: la dirección base del backend.
    /// </summary>
    public class Configuracion
    {
        public string GetEndPoint => App.URL;
    }
}
