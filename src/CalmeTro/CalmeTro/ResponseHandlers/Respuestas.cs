/*
 * Reply classes whose property names match the JSON fields that ResponseHandler maps ResponseBody
 * entries onto. ConfigMunicipio.GetConfigMunicipio posts a municipality id, reports connection or
 * server errors as alerts on the given page, and on success stores the first returned
 * configuration in App.MunicipioConf. After a failure or an empty result, App.MunicipioConf keeps
 * whatever it held before.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using CalmeTro.Connections;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CalmeTro.ResponseHandlers
{
    public class CommonResponse
    {
        public string Mensaje { get; set; }
    }

    public class Estados
    {
        public long Id_estado { get; set; }
        public string Estado { get; set; }
    }

    public class Municipos
    {
        public long Id_municipio { get; set; }
        public string Municipio { get; set; }
    }

    public class Vehiculo
    {
        public long Id_vehiculo { get; set; }
        public string Matricula { get; set; }
        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string Color { get; set; }
    }

    public class Parking
    {
        public string Matricula { get; set; }
        public string Municipio { get; set; }
        /// <summary>
        /// The three date fields must parse as DateTime; an unparsable value sends the whole array
        /// through ResponseHandler's alert path and yields an empty list.
        /// </summary>
        public DateTime FechaEstacionamiento { get; set; }
        public DateTime HoraInicio { get; set; }
        public DateTime HoraFin { get; set; }
        public decimal TiempoComprado { get; set; }
    }

    public class Infraccion
    {
        public int Id { get; set; }
        public string Fecha { get; set; }
        public string Folio { get; set; }
        public string Marca { get; set; }
        public string MatriculaVehiculo { get; set; }
        public string Modelo { get; set; }
        public string Color { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// Kept as text exactly as sent, unlike MontoMunicipal, which must parse as a number.
        /// </summary>
        public string Monto { get; set; }
        public string Municipio { get; set; }
        public string MunicipioId { get; set; }
        public int Tipo { get; set; }
        public decimal MontoMunicipal { get; set; }
        public bool Pagada { get; set; }
    }

    public class ConfigMunicipio
    {
        public long Id_municipio { get; set; }
        public string Municipio { get; set; }
        public string Unidad { get; set; }
        public decimal CostroHr { get; set; }
        public string TipoMedida { get; set; }

        /// <summary>
        /// Static and fire-and-await; it needs App.URL and App.Token and returns nothing, so
        /// callers read the result from App.MunicipioConf afterwards.
        /// </summary>
        public static async Task GetConfigMunicipio(long idMunicipio, Page page)
        {
            // The body has the shape {"token": ..., "data": {"Id_municipio": ...}}.
            var Data = new { token = App.Token, data = new { Id_municipio = idMunicipio } };
            APIConnection Connection = new APIConnection(App.URL + "UsuarioFinal/api/Municipios/getMunicipioConfig");
            await Connection.GetData(new StringContent(JsonConvert.SerializeObject(Data)));
            if (Connection.Error)
            {
                await page.DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
                return;
            }
            ResponseHandler Respuesta = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
            if (!string.IsNullOrEmpty(Respuesta.Error))
            {
                await page.DisplayAlert("Error", Respuesta.Error, "Aceptar");
                return;
            }
            List<ConfigMunicipio> Lista = Respuesta.ParseJSONToConfigMunicipio(Respuesta.ResponseBody, page);
            // Only the first configuration is used; any further entries are ignored.
            if (Lista.Count > 0)
            {
                App.MunicipioConf = Lista[0];
            }
        }
    }
}
