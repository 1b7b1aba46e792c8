// Stand-in for CalmeTro's backend (the real one cannot be had here): the web host,
// the routes, and the one helper that reads a request field by any of its names.
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalmeTro.Server
{
    public static class Servidor
    {
        /// <summary>Builds, seeds (datos.json beside the assembly unless another file is given) and starts a server
        /// on url with its own fresh state; stop it with StopAsync/DisposeAsync.</summary>
        public static WebApplication Iniciar(string url, string archivoDatos = null)
        {
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().UseUrls(url);
            builder.Services.AddRoutingCore();
            var app = builder.Build();
            var backend = new Backend(archivoDatos ?? Path.Combine(AppContext.BaseDirectory, "datos.json"));

            app.MapPost("/UsuarioFinal/api/{**ruta}", async (HttpContext ctx) =>
            {
                string texto;
                using (var lector = new StreamReader(ctx.Request.Body, Encoding.UTF8)) texto = await lector.ReadToEndAsync();
                string ruta = (ctx.Request.RouteValues["ruta"] as string ?? "").Trim('/');
                object respuesta = backend.Atender(ruta, Json.Leer(texto));
                if (respuesta == null)
                {
                    ctx.Response.StatusCode = 404;
                    respuesta = Backend.Err("Ruta no encontrada: " + ruta);
                }
                ctx.Response.ContentType = "application/json; charset=utf-8";
                await ctx.Response.WriteAsync(JsonConvert.SerializeObject(respuesta));
            });
            app.MapGet("/Infraccion/ImagenInfraccion", async (HttpContext ctx) =>
            {
                long.TryParse(ctx.Request.Query["Id"].ToString(), out long id);
                string imagen = backend.ImagenInfraccion(id);
                if (imagen == null) ctx.Response.StatusCode = 404;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                await ctx.Response.WriteAsync(imagen ?? "Imagen no encontrada");
            });

            app.StartAsync().GetAwaiter().GetResult();
            backend.Base = app.Urls.First().TrimEnd('/') + "/";
            return app;
        }
    }

    /// <summary>Reading requests: the app names one field in many ways and nests it anywhere.</summary>
    public static class Json
    {
        public static JToken Leer(string texto)
        {
            try
            {
                using var lector = new JsonTextReader(new StringReader(texto ?? "")) { DateParseHandling = DateParseHandling.None };
                var token = JToken.ReadFrom(lector);
                if (token is JContainer) return token;
            }
            catch (JsonException)
            {
                if ((texto ?? "").Contains('='))   // form-encoded, just in case
                {
                    var form = new JObject();
                    foreach (var par in QueryHelpers.ParseQuery(texto)) form[par.Key] = par.Value.ToString();
                    return form;
                }
            }
            return new JObject();
        }

        /// <summary>The first non-null plain value named by any of the names (tried in order),
        /// case-insensitive, at any depth (shallowest first).</summary>
        public static JValue Campo(JToken raiz, params string[] nombres)
        {
            foreach (string nombre in nombres)
            {
                var cola = new Queue<JToken>();
                cola.Enqueue(raiz);
                while (cola.Count > 0)
                {
                    var actual = cola.Dequeue();
                    if (actual is JObject obj)
                        foreach (var p in obj.Properties())
                        {
                            if (p.Value is JValue v && v.Type != JTokenType.Null && string.Equals(p.Name, nombre, StringComparison.OrdinalIgnoreCase)) return v;
                            if (p.Value is JContainer) cola.Enqueue(p.Value);
                        }
                    else if (actual is JArray arr)
                        foreach (var item in arr) if (item is JContainer) cola.Enqueue(item);
                }
            }
            return null;
        }

        public static string Texto(JToken raiz, params string[] nombres) =>
            Campo(raiz, nombres)?.ToString(CultureInfo.InvariantCulture).Trim() ?? "";

        /// <summary>Numbers may come as numbers or as strings ("2", "1.5", "1,5").</summary>
        public static double? Numero(JToken raiz, params string[] nombres)
        {
            string texto = Texto(raiz, nombres).Replace(',', '.');
            return double.TryParse(texto, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : null;
        }
    }
}
