/*
 * Minimal POST client. Each APIConnection targets one URL. GetData posts the given content and
 * leaves the outcome in Response, Error and ErrorMessage, which callers read after awaiting it.
 * HttpContentParams only pairs two values of caller-chosen types.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace CalmeTro.Connections
{
    public class APIConnection
    {
        /// <summary>
        /// Static, so every instance shares one HttpClient and its connections instead of creating
        /// a client per request.
        /// </summary>
        private static readonly HttpClient Cliente = new HttpClient();
        private readonly string Url;

        public string Response { get; private set; }
        public bool Error { get; private set; }
        public string ErrorMessage { get; private set; }

        public APIConnection(string url)
        {
            Url = url;
        }

        public async Task GetData(HttpContent content)
        {
            try
            {
                HttpResponseMessage Respuesta = await Cliente.PostAsync(Url, content);
                // The body is read even for a failure status, so Response holds whatever the
                // server sent. If an exception is thrown, Response keeps its earlier value, which
                // is null on a new instance.
                Response = await Respuesta.Content.ReadAsStringAsync();
                Error = !Respuesta.IsSuccessStatusCode;
                if (Error)
                {
                    // Gives, for example, "404 Not Found".
                    ErrorMessage = (int)Respuesta.StatusCode + " " + Respuesta.ReasonPhrase;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request or the body read is turned into Error with its
                // message; GetData itself does not throw.
                Error = true;
                ErrorMessage = ex.Message;
            }
        }
    }

    public class HttpContentParams<T, U>
    {
        public T Dato { get; set; }
        public U Origen { get; set; }

        public HttpContentParams(T dato, U origen)
        {
            Dato = dato;
            Origen = origen;
        }
    }
}
