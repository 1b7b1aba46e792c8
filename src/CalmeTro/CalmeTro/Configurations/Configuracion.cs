namespace CalmeTro.Configurations
{
    /// <summary>
    /// Configuración de la aplicación: la dirección base del backend.
    /// </summary>
    public class Configuracion
    {
        /// <summary>
        /// Reads App.URL on every access, so later changes are seen.
        /// </summary>
        public string GetEndPoint => App.URL;
    }
}
