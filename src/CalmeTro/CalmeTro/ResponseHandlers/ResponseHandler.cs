/*
 * Reply envelope (a JSON array ResponseBody and an Error text) plus typed readers that turn the
 * array into lists of reply classes. Every reader funnels into ParseJSON, which returns an empty
 * list for a null array. When conversion fails, ParseJSON shows an alert on the given page and
 * also returns an empty list, so callers never receive null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace CalmeTro.ResponseHandlers
{
    public class ResponseHandler
    {
        public JArray ResponseBody { get; set; }
        public string Error { get; set; }

        public List<CommonResponse> ParseJSONToCommonResponse(JArray body, Page page)
        {
            return ParseJSON<CommonResponse>(body, page);
        }

        public List<Estados> ParseJSONToEstados(JArray body, Page page)
        {
            return ParseJSON<Estados>(body, page);
        }

        public List<Municipos> ParseJSONToMunicipios(JArray body, Page page)
        {
            return ParseJSON<Municipos>(body, page);
        }

        /// <summary>
        /// Copies the parsed list into an ObservableCollection; the infraction reader does the
        /// same, while the other readers return plain lists.
        /// </summary>
        public ObservableCollection<Vehiculo> ParseJSONToVehiculos(JArray body, Page page)
        {
            return new ObservableCollection<Vehiculo>(ParseJSON<Vehiculo>(body, page));
        }

        public List<Parking> ParseJSONToParking(JArray body, Page page)
        {
            return ParseJSON<Parking>(body, page);
        }

        public ObservableCollection<Infraccion> ParseJSONToInfraccion(JArray body, Page page)
        {
            return new ObservableCollection<Infraccion>(ParseJSON<Infraccion>(body, page));
        }

        public List<ConfigMunicipio> ParseJSONToConfigMunicipio(JArray body, Page page)
        {
            return ParseJSON<ConfigMunicipio>(body, page);
        }

        private List<T> ParseJSON<T>(JArray body, Page page)
        {
            if (body == null)
            {
                return new List<T>();
            }
            try
            {
                // Newtonsoft maps each array element onto T by property name, matching names
                // without regard to case; a value that cannot fit its property type makes the
                // whole call throw.
                return body.ToObject<List<T>>();
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the empty list returns while the alert shows. The
                // page must be non-null, or this catch path throws.
                page.DisplayAlert("Error", "No se pudo leer la respuesta del servidor: " + ex.Message, "Aceptar");
                return new List<T>();
            }
        }
    }
}
