/*
 * Shared application object. It holds the session, the server address, the request token and the
 * colours as static fields that the pages read and write, such as Login and VehiculoPopUp. Its
 * constructor registers font aliases as resources, seeds the persisted Properties with defaults,
 * and chooses the first page from the stored registration flag.
 */
using System;
using CalmeTro.Configurations;
using CalmeTro.ResponseHandlers;
using CalmeTro.TypesClasses;
using Xamarin.Forms;

namespace CalmeTro
{
    public class App : Application
    {
        public static Usuario Usuario;
        public static bool UserLoged;
        public static bool KeepSessionActive;
        public static string MainUserEmail;
        public static ConfigMunicipio MunicipioConf;

        public static string URL = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CALMETRO_API_URL"))
            ? "http://127.0.0.1:5080/"
            : Environment.GetEnvironmentVariable("CALMETRO_API_URL");
        public static string apiPass = "12345";
        public static string Token = "12345";
        public static Configuracion Config = new Configuracion();

        public static Color COLOR_MENUBAR = Color.FromHex("#29438F");
        public static Color COLOR_APPBAR = Color.FromHex("#29438F");
        public static Color COLOR_FONDO_WIDGET = Color.FromHex("#F2F4FA");

        public App()
        {
            Resources = new ResourceDictionary();
            Resources.Add("CantarellNormal", "Cantarell");
            Resources.Add("CantarellBold", "Cantarell Bold");
            Resources.Add("CantarellItalicBold", "Cantarell Bold Italic");
            Resources.Add("FontAwesome", "FontAwesome");

            // Each key is written only when it is absent, so values persisted by earlier runs
            // survive. This also makes the indexer reads below and in Login safe from a
            // missing-key exception.
            ValorInicial("Registered", 0);
            ValorInicial("MainUserEmail", "");
            ValorInicial("KeepSessionActive", 0);
            ValorInicial("LastEstadoParking", "");
            ValorInicial("LastMunicipioParking", "");
            ValorInicial("LastVehiculoParking", "");
            ValorInicial("LastFormaPagoParking", "");
            ValorInicial("LastTiempoParking", "");
            ValorInicial("NotificadoNuevoTiempo", false);

            // Only a stored value of 1 leads to Login. The seeded 0, or any other number, shows
            // the registration page wrapped in a NavigationPage, which gives it a navigation
            // stack.
            if (Convert.ToInt32(Properties["Registered"]) == 1)
            {
                MainPage = new Login();
            }
            else
            {
                MainPage = new NavigationPage(new Registro());
            }
        }

        /// <summary>
        /// Never overwrites an existing key; the object passed in becomes the stored default.
        /// </summary>
        private void ValorInicial(string clave, object valor)
        {
            if (!Properties.ContainsKey(clave))
            {
                Properties[clave] = valor;
            }
        }
    }
}
