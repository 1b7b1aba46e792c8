/*
 * Lets the signed-in user pick a state, a municipality and a filter, then asks the API for that
 * user's infractions and lists them. The constructor starts loading states. Picking a state loads
 * its municipalities, and after each list loads SetDefaultValues preselects the user's own state
 * and municipality. The query button runs ValidarFields before GetInfracciones posts a JSON body
 * through APIConnection and refills the collection shown by the list view. Tapping a row opens a
 * detail page built from that infraction's fields.
 */
using Newtonsoft.Json;
using CalmeTro.ResponseHandlers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalmeTro.Connections;
using CalmeTro.Requests;
using System.Net.Http;
using CalmeTro.TypesClasses;

namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Infracciones : ContentPage
    {
        /// <summary>
        /// Used only by GetInfracciones, which creates a new connection for each request and sets
        /// this back to null once the reply is handled.
        /// </summary>
        APIConnection Connection;
        ResponseHandler JSONResponse;
        /// <summary>
        /// Relative endpoints; each is appended to App.URL when a connection is created.
        /// </summary>
        string GetInfraccionesEndPoint = "UsuarioFinal/api/Users/getInfracciones";
        string EndPointGetEstados = "UsuarioFinal/api/Estados/getEstados";
        string EndPointGetMunicipios = "UsuarioFinal/api/Municipios/getMunicipios";

        List<String> ListaEstados;
        List<String> ListaMunicipios;
        /// <summary>
        /// One instance is kept for the page's life and cleared and refilled on each query, so the
        /// list view always shows the same collection.
        /// </summary>
        ObservableCollection<Infraccion> ListaInfracciones;
        public Infracciones()
        {
            InitializeComponent();
            ListaEstados = new List<String>();
            ListaMunicipios = new List<String>();
            ListaInfracciones = new ObservableCollection<Infraccion>();
            this.BindingContext = new AppColors();
            // GetEstados is async void, so the constructor does not wait for it and the filter
            // default below is applied before any states arrive.
            GetEstados();
            cmbFiltro.SelectedIndex = 0;

        }

        /// <summary>
        /// Builds the request from the pickers, posts it, replaces the list contents with the
        /// parsed result or an empty list, then updates the title and restores the indicator and
        /// button.
        /// </summary>
        private async void GetInfracciones()
        {
            bool isDefaultValues = false;
            //Se prepara la información para realizar la petición
            string Municipio = "";
            string DefaultMunicipioID = "";
            string TipoFiltro = "";

            // With no municipality selected, the user's stored municipality id is sent instead and
            // isDefaultValues switches the request to the id-based shape.
            if (cmbMunicipio.SelectedIndex != -1)
            {
                Municipio = cmbMunicipio.SelectedItem.ToString();
            }
            else
            {
                DefaultMunicipioID = App.Usuario.Id_municipio.ToString();
                isDefaultValues = true;
            }

            if (cmbFiltro.SelectedIndex != -1)
            {

                TipoFiltro = cmbFiltro.SelectedItem.ToString();
            }
            else
            {
                // "Todas" is also the value checked later to choose the list title.
                TipoFiltro = "Todas";
            }

            // The button stays disabled while the request runs and is re-enabled at the end of the
            // method.
            ProcessingIndicator.IsVisible = true;
            btnConsultar.IsEnabled = false;

            StringContent JSONdata ;
            //Aqui se compara si se esta tratando de cunsultar con los datos por defaul del usuario o de la seleccion de los catalogos
            if (isDefaultValues)
            {
                JSONdata = new StringContent(JsonConvert
                .SerializeObject(new GenericRequest<string, GetInfraccionesRequest<Int64, string, string>>
                (
                "12345"
                , new GetInfraccionesRequest<Int64, string, string>(App.Usuario.Id_usuariof, DefaultMunicipioID, TipoFiltro)
                )
                ));
            }
            else
            {
                JSONdata = new StringContent(JsonConvert
                .SerializeObject(new GenericRequest<string, GetInfraccionesPorMunicipioRequest<Int64, string, string>>
                (
                "12345"
                , new GetInfraccionesPorMunicipioRequest<Int64, string, string>(App.Usuario.Id_usuariof, Municipio, TipoFiltro)
                )
                ));
            }



            Connection = new APIConnection(App.URL + GetInfraccionesEndPoint);
            // Error, Response and ErrorMessage are read only after this await completes.
            await Connection.GetData(JSONdata);

            if (!Connection.Error)
            {
                try
                {
                    JSONResponse = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    // An empty Error field means success; a non-empty one is shown to the user as
                    // information and the list is emptied.
                    if (String.IsNullOrEmpty(JSONResponse.Error))
                    {
                        ObservableCollection<CalmeTro.ResponseHandlers.Infraccion> Infracciones = JSONResponse.ParseJSONToInfraccion(JSONResponse.ResponseBody, this);

                        // Items are copied one by one into the existing collection rather than
                        // replacing it, so ItemsSource keeps pointing at ListaInfracciones.
                        ListaInfracciones.Clear();
                        for (int i = 0; i < Infracciones.Count; i++)
                        {
                            ListaInfracciones.Add(Infracciones[i]);
                        }


                    }
                    else
                    {
                        ListaInfracciones.Clear();
                        await DisplayAlert("Información", JSONResponse.Error, "Aceptar");
                    }


                }
                catch (Exception e)
                {
                    await DisplayAlert("Error", "Ocurrió un problema al actualizar los datos, intentelo nuevamente... " + e.Message + ". Respuesta de servidor: " + Connection.Response, "Aceptar");
                    btnConsultar.IsEnabled = true;
                }

            }
            else
            {
                ListaInfracciones.Clear();
                await DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
            }

            Connection = null;

            InfraccionesListView.ItemsSource = ListaInfracciones;


            // For any filter other than "Todas", the selected text is appended, so a filter value
            // v gives the title "Infracciones v".
            if (TipoFiltro == "Todas")
            {
                lblTituloInfracciones.Text = "Todas Las Infracciones";
            }
            else
            {
                lblTituloInfracciones.Text = "Infracciones " + TipoFiltro;
            }
            
            ProcessingIndicator.IsVisible = false;
            btnConsultar.IsEnabled = true;

        }

        /// <summary>
        /// Requests the state catalogue with only the leading string, adds each state name to
        /// ListaEstados, binds it to cmbEstado and then applies the user's defaults.
        /// </summary>
        private async void GetEstados()
        {
            //Se encarga de obtener los estados de la base de datos para ponerlo en el filtro Cambo Estado de Picker
            List<String> ListaEstadosEmpty = new List<string>();
            try
            {
                ProcessingIndicator.IsVisible = true;
                StringContent JSONRequest = new StringContent(JsonConvert
                .SerializeObject(new GenericRequest<string>
                (
                "12345"
                )
                ));
                APIConnection Connection = new APIConnection(App.URL + EndPointGetEstados);

                await Connection.GetData(JSONRequest);

                ResponseHandler JSONResponse;
                // On a connection error an empty ResponseHandler is parsed instead of a server
                // reply.
                if (!Connection.Error)
                {
                    JSONResponse = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                }
                else
                {
                    JSONResponse = new ResponseHandler();
                }
                List<Estados> Estados = JSONResponse.ParseJSONToEstados(JSONResponse.ResponseBody, this);

                // Names are appended without clearing ListaEstados; the only call shown is from
                // the constructor.
                for (int i = 0; i < Estados.Count; i++)
                {
                    ListaEstados.Add(Estados[i].Estado);
                }

            }
            catch (Exception e)
            {
                await DisplayAlert("Error", "No se puede procesar la operación, intentelo mas tarde", "Aceptar");
                cmbEstado.ItemsSource = ListaEstadosEmpty;
                ProcessingIndicator.IsVisible = false;
                return;
            }

            // ItemsSource has to be set before SetDefaultValues, which searches the picker's items
            // for the user's state.
            cmbEstado.ItemsSource = ListaEstados;

            SetDefaultValues();

            ProcessingIndicator.IsVisible = false;

            return;
        }

        /// <summary>
        /// Takes an event handler's signature and reads the state from cmbEstado.SelectedItem, then
        /// fetches and binds that state's municipalities.
        /// </summary>
        private async void GetMunicipios(object sender, EventArgs args)
        {
            //En base a lo seleccionado en el picker Filtro Estado crea el filtro de Municipio

            ProcessingIndicator.IsVisible = true;

            //Obtine el estado seleccionado 
            string estado = cmbEstado.SelectedItem.ToString();


            // An empty state name sends no request.
            if (estado != "")
            {
                try
                {
                    // A new list is made on each call, so the previous state's municipalities are
                    // dropped and not merged.
                    ListaMunicipios = new List<String>();
                    StringContent JSONRequest = new StringContent(JsonConvert
                   .SerializeObject(new GenericRequest<string, GetMunicipiosRequest<string>>
                   (
                   "12345"
                   , new GetMunicipiosRequest<string>(estado)
                   )
                   ));
                    APIConnection Connection = new APIConnection(App.URL + EndPointGetMunicipios);
                    await Connection.GetData(JSONRequest);
                    ResponseHandler JSONResponse;

                    if (!Connection.Error)
                    {
                        JSONResponse = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    }
                    else
                    {
                        JSONResponse = new ResponseHandler();
                    }
                    // Only the Municipio name of each parsed item goes into the picker.
                    List<Municipos> Municipos = JSONResponse.ParseJSONToMunicipios(JSONResponse.ResponseBody, this);

                    for (int i = 0; i < Municipos.Count; i++)
                    {
                        ListaMunicipios.Add(Municipos[i].Municipio);
                    }
                }
                catch
                {
                    await DisplayAlert("Error", "No se puede procesar la operación, intentelo mas tarde", "Aceptar");
                    cmbMunicipio.ItemsSource = ListaMunicipios;
                    ProcessingIndicator.IsVisible = false;
                    return;
                }

                cmbMunicipio.ItemsSource = ListaMunicipios;
                // This also runs the state match again, along with selecting the user's
                // municipality from the newly bound list.
                SetDefaultValues();
                ProcessingIndicator.IsVisible = false;
            }

            return;
        }

        /// <summary>
        /// Selects, in each picker that has items, the entry whose text equals the user's stored
        /// state or municipality. If none matches, the selection is left unchanged. The loops do
        /// not stop at a match, so the last equal entry wins. For example, with items ["A", "B"]
        /// and a stored state of "B", cmbEstado.SelectedIndex becomes 1.
        /// </summary>
        private void SetDefaultValues()
        {
            if (cmbEstado.ItemsSource != null)
            {
                for (int i = 0; i < cmbEstado.ItemsSource.Count; i++)
                {
                    if (cmbEstado.ItemsSource[i].ToString() == App.Usuario.Estado)
                    {
                        cmbEstado.SelectedIndex = i;
                    }
                }
            }

            if (cmbMunicipio.ItemsSource != null)
            {
                for (int i = 0; i < cmbMunicipio.ItemsSource.Count; i++)
                {
                    if (cmbMunicipio.ItemsSource[i].ToString() == App.Usuario.Municipio)
                    {
                        cmbMunicipio.SelectedIndex = i;
                    }
                }
            }


        }

        /// <summary>
        /// State is checked before municipality, so at most one alert is shown and the caller gets
        /// false as soon as either picker has no selection.
        /// </summary>
        private bool ValidarFields()
        {
            //Verifica que no estén datos vacios  en los campos
            try
            {
                if (cmbEstado.SelectedIndex == -1)
                {
                    DisplayAlert("Error", "Para consultar infracciones seleccione el Estado", "Aceptar");
                    return false;
                }
                if (cmbMunicipio.SelectedIndex == -1)
                {
                    DisplayAlert("Error", "Para consultar infracciones seleccione un Municipio", "Aceptar");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", "Mensaje: " + ex.Message + " Origen: " + ex.Source + " Traza en pila: " + ex.StackTrace, "Aceptar");
                return false;
            }
        }

        /// <summary>
        /// GetInfracciones runs only after both pickers pass validation. It is async void, so this
        /// handler does not wait for the query to finish.
        /// </summary>
        private async void btnConsultar_Clicked(object sender, EventArgs e)
        {
            if (ValidarFields())
            {
                GetInfracciones();
            }


        }

        private async void InfraccionesListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item is cast to Infraccion, and its fourteen fields are passed by
            // position, so their order must match the InfraccionesDetail constructor.
            Infraccion Infraccion = e.Item as Infraccion;
            await Navigation.PushAsync(new InfraccionesDetail(Infraccion.Fecha, Infraccion.Folio, Infraccion.Marca, Infraccion.MatriculaVehiculo, Infraccion.Modelo, Infraccion.Color, Infraccion.Descripcion, Infraccion.Monto, Infraccion.Municipio, Infraccion.MunicipioId, Infraccion.Tipo, Infraccion.MontoMunicipal, Infraccion.Pagada, Infraccion.Id));
            // Clearing the selection after navigating removes the highlight, so the same row can
            // be tapped again.
            InfraccionesListView.SelectedItem = null;
        }


    }
}
