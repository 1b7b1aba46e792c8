/*
 * Runs a purchase form backed by a remote API, where each request is a JSON body carrying an
 * application_id. On construction the page loads the states. Picking a state loads its
 * municipalities, and picking a municipality loads that municipality's configuration. The
 * configuration sets the unit and rate that turn the entered time into CostoMonedero whenever the
 * time text changes. The buy button validates the form, posts the order and, on success, opens a
 * card-payment popup with the returned URL. UpdateAfterCardPayment then closes the page.
 * ConfMunicipio is the shared state that must be loaded before validation will let a purchase
 * through.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalmeTro.ResponseHandlers;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using CalmeTro.Connections;
using System.Net.Http;
using CalmeTro.TypesClasses;

namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComprarMonedero : ContentPage
    {
        /// <summary>
        /// Paths are appended to App.URL for each request, and every call goes through
        /// APIConnection.GetData with a serialized anonymous object.
        /// </summary>
        private string EndPointGetEstados = "UsuarioFinal/api/Estados/getEstados";
        private string EndPointGetMunicipios = "UsuarioFinal/api/Municipios/getMunicipios";
        private string getConfigMunicipio = "UsuarioFinal/api/Municipios/getMunicipioConfig";
        private string EndPointComprarMonedero = "UsuarioFinal/api/Monederos/ComprarMonedero";


        /// <summary>
        /// Names bound as ItemsSource of the state and municipality pickers; position i matches
        /// record i of the parsed API list, which is how the saved user value is located.
        /// </summary>
        List<string> ListaEstados;
        List<string> ListaMunicipios;

        /// <summary>
        /// Null until GetConfigMunicipio succeeds, reset to null on every municipality change, and
        /// required by ValidarFields and CalculaCostoEstacionamiento.
        /// </summary>
        ConfigMunicipio ConfMunicipio;

        /// <summary>
        /// Set from the purchase response's Referencia when the order succeeds.
        /// </summary>
        string ReferenciaPagoTarjeta;

        /// <summary>
        /// Last cost computed from the time entry; it is sent in the purchase request under the
        /// property name CostoMonedero.
        /// </summary>
        double CostoMonedero;
        public ComprarMonedero()
        {
            InitializeComponent();
            ListaEstados = new List<string>();
            ListaMunicipios = new List<string>();

            // GetEstados is async void, so the constructor returns before states arrive; the
            // processing indicator covers the wait.
            GetEstados();
            // Defaults the payment picker to its first option so a payment form is selected before
            // validation.
            cmbFormaPago.SelectedIndex = 0;
            // Prefills the invoice email with the signed-in user's address; the user may edit it.
            txtEmail.Text = App.Usuario.Correo;

        }

        private async void GetEstados()
        {
            List<string> est = new List<string>();
            // Stays -1 when the user's saved state is not in the list, in which case nothing is
            // preselected.
            int EstadoIndex = -1;

            try
            {
                ProcessingIndicator.IsVisible = true;
                var solicitud = new
                {
                    application_id = "12345"
                };
                StringContent parametros = new StringContent(JsonConvert.SerializeObject(solicitud));
                APIConnection Connection = new APIConnection(App.URL + EndPointGetEstados);
                await Connection.GetData(parametros);
                ResponseHandler resp;

                // On a connection error an empty ResponseHandler is parsed instead of
                // deserializing the response.
                if (!Connection.Error)
                {
                    resp = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                }
                else
                {
                    resp = new ResponseHandler();
                }

                List<Estados> Estados = resp.ParseJSONToEstados(resp.ResponseBody, this);

                // Collects the names and remembers where the user's saved state sits; if the third
                // name equals App.Usuario.Estado, EstadoIndex becomes 2, and with duplicate names
                // the last match wins.
                for (int i = 0; i < Estados.Count; i++)
                {
                    ListaEstados.Add(Estados[i].Estado);
                    if (ListaEstados[i].ToString() == App.Usuario.Estado)
                    {
                        EstadoIndex = i;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure leaves the state picker with an empty list and hides the indicator;
                // the return skips the preselection below.
                await DisplayAlert("Error", "No se puede procesar la operación, intentelo mas tarde", "Aceptar");
                cmbEstado.ItemsSource = est;
                ProcessingIndicator.IsVisible = false;
                return;
            }

            cmbEstado.ItemsSource = ListaEstados;

            if (EstadoIndex != -1)
            {
                cmbEstado.SelectedIndex = EstadoIndex;
            }

            ProcessingIndicator.IsVisible = false;
        }

        /// <summary>
        /// Reads SelectedItem before the try, so it expects a state to be selected when called;
        /// sender and args are not used.
        /// </summary>
        private async void GetMunicipios(object sender, EventArgs args)
        {

            ProcessingIndicator.IsVisible = true;
            string Estado = cmbEstado.SelectedItem.ToString();
            int MunicipioIndex = -1;
            if (!Estado.Equals(""))
            {
                try
                {
                    // A fresh list per call keeps municipalities from a previously chosen state
                    // from piling up.
                    ListaMunicipios = new List<string>();
                    var solicitud = new
                    {
                        application_id = "12345",
                        parametros = new
                        {
                            estado = Estado
                        }
                    };
                    StringContent parametros = new StringContent(JsonConvert.SerializeObject(solicitud));
                    APIConnection Connection = new APIConnection(App.URL + EndPointGetMunicipios);
                    await Connection.GetData(parametros);
                    ResponseHandler resp;

                    if (!Connection.Error)
                    {
                        resp = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    }
                    else
                    {
                        resp = new ResponseHandler();
                    }

                    List<Municipos> ListMunicipios = resp.ParseJSONToMunicipios(resp.ResponseBody, this);
                    for (int i = 0; i < ListMunicipios.Count; i++)
                    {
                        ListaMunicipios.Add(ListMunicipios[i].Municipio);
                        // Same matching as for states: the index of the user's saved municipality
                        // is kept for preselection.
                        if (ListaMunicipios[i].ToString() == App.Usuario.Municipio)
                        {
                            MunicipioIndex = i;
                        }
                    }

                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", "No se puede procesar la operación, intentelo mas tarde", "Aceptar");
                    // On failure the picker shows whatever names were added before the exception.
                    cmbMunicipio.ItemsSource = ListaMunicipios;
                    ProcessingIndicator.IsVisible = false;
                    return;
                }

                cmbMunicipio.ItemsSource = ListaMunicipios;

                if (MunicipioIndex != -1)
                {
                    cmbMunicipio.SelectedIndex = MunicipioIndex;
                }

                ProcessingIndicator.IsVisible = false;
            }
        }

        /// <summary>
        /// Validates, then disables the button so the order cannot be sent twice. On success the
        /// button and indicator stay disabled while the payment popup is open; every failure path
        /// re-enables them.
        /// </summary>
        private async void btnEstacionarse_Clicked(object sender, EventArgs e)
        {
            if (await ValidarFields())
            {
                ProcessingIndicator.IsVisible = true;
                btnEstacionarse.IsEnabled = false;

                    // The time is sent as the raw entry text, already checked to be an integer,
                    // alongside the unit from the loaded configuration and the computed cost.
                    var solicitud = new
                    {
                        application_id = "12345",
                        parametros = new
                        {
                            Usuario = App.Usuario.Id_usuariof,
                            Municipio = cmbMunicipio.SelectedItem.ToString(),
                            FormaPago = cmbFormaPago.SelectedItem.ToString(),
                            TiempoComprado = txtOtroTiempoEstacionamiento.Text,
                            Unidad = ConfMunicipio.Unidad,
                            CostoMonedero,
                            OptionsFactura = new
                            {
                                Email = txtEmail.Text
                            }
                    }
                    };

                    StringContent parametros = new StringContent(JsonConvert.SerializeObject(solicitud));
                    APIConnection Connection = new APIConnection(App.URL + EndPointComprarMonedero);
                    await Connection.GetData(parametros);
                    if (!Connection.Error)
                    {
                        try
                        {

                            // Only the shape of this object matters; DeserializeAnonymousType uses
                            // it as a template to read URL, Referencia and Error.
                            var Anonymous = new
                            {
                                ResponseBody = new
                                {
                                    URL = "",
                                    Referencia = ""
                                },
                                Error = ""
                            };
                            var JsonAnonymous = JsonConvert.DeserializeAnonymousType(Connection.Response, Anonymous);

                            // A missing or empty Error is treated as success.
                            if (string.IsNullOrEmpty(JsonAnonymous.Error))
                            {
                                ReferenciaPagoTarjeta = JsonAnonymous.ResponseBody.Referencia;
                                // The popup receives the payment URL and this page; PushAsync is
                                // not awaited.
                                PopupNavigation.Instance.PushAsync(new PagoTarjetaPopUp(JsonAnonymous.ResponseBody.URL, this));

                            }
                            else
                            {
                                await DisplayAlert("", JsonAnonymous.Error, "Aceptar");
                                ProcessingIndicator.IsVisible = false;
                                btnEstacionarse.IsEnabled = true;
                            }
                        }
                        catch (Exception exc)
                        {
                            await DisplayAlert("Error", "Ocurrió un problema al obtener los datos, intentelo nuevamente... " + exc.Message, "Aceptar");
                            ProcessingIndicator.IsVisible = false;
                            btnEstacionarse.IsEnabled = true;
                        }
                    }
                    else
                    {
                        await DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
                        ProcessingIndicator.IsVisible = false;
                        btnEstacionarse.IsEnabled = true;
                    }
                
            }
        }

        /// <summary>
        /// Checks run in a fixed order: state, municipality, loaded configuration, integer time,
        /// payment form, then email for card payments. The first failure shows an alert, focuses
        /// the field and returns false.
        /// </summary>
        private async Task<bool> ValidarFields()
        {

            if (cmbEstado.SelectedIndex == -1)
            {
                await DisplayAlert("", "Seleccione un Estado para comprar monedero.", "Aceptar");
                cmbEstado.Focus();
                return false;
            }

            if (cmbMunicipio.SelectedIndex == -1)
            {
                await DisplayAlert("", "Seleccione un municipio para comprar monedero", "Aceptar");
                cmbMunicipio.Focus();
                return false;
            }

            // Catches the window between a municipality change, which clears ConfMunicipio, and
            // the arrival of its configuration.
            if (ConfMunicipio == null)
            {
                await DisplayAlert("", "No se pudo obtener la configuración del municipio, intentelo mas tarde.", "Aceptar");
                cmbMunicipio.Focus();
                return false;
            }

            // int.TryParse rejects blanks and decimals such as "1.5".
            if (!int.TryParse(txtOtroTiempoEstacionamiento.Text, out _))
            {
                await DisplayAlert("", "Ingrese el tiempo para la compra de su Monedero", "Aceptar");
                txtOtroTiempoEstacionamiento.Focus();
                return false;
            }
            else
            {
                // Guarantees SelectedItem is non-null for the text comparison below.
                if (cmbFormaPago.SelectedIndex == -1)
                {
                    cmbFormaPago.SelectedIndex = 0;
                }

                // The email is required only when the payment text is exactly "Tarjeta De
                // Crédito".
                if (cmbFormaPago.SelectedItem.ToString() == "Tarjeta De Crédito")
                {
                    if (string.IsNullOrEmpty(txtEmail.Text))
                    {
                        await DisplayAlert("", "Ingrese un Correo Electrónico para hacer su pago con Tarjeta", "Aceptar");
                        txtEmail.Focus();
                        return false;
                    }
                }
            }


            return true;

        }
        /// <summary>
        /// Looks up the configuration by name with id 0; on success keeps the first record of the
        /// list.
        /// </summary>
        private async void GetConfigMunicipio(string NombreMunicipio)
        {
            var solicitud = new
            {
                application_id = "12345",
                parametros = new
                {
                    id = 0,
                    nombre = NombreMunicipio
                }
            };

            StringContent parametros = new StringContent(JsonConvert.SerializeObject(solicitud));
            APIConnection Connection = new APIConnection(App.URL + getConfigMunicipio);
            await Connection.GetData(parametros);
            if (!Connection.Error)
            {
                try
                {
                    ResponseHandler JR = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    if (string.IsNullOrEmpty(JR.Error))
                    {
                        List<ConfigMunicipio> ListConfigMunicipio = JR.ParseJSONToConfigMunicipio(JR.ResponseBody, this);


                        if (ListConfigMunicipio.Count > 0)
                        {
                            ConfMunicipio = ListConfigMunicipio[0];
                            // Re-prices immediately, so a time typed before the configuration
                            // arrived gets a cost; the null event args are not read by the
                            // handler.
                            txtOtroTiempoEstacionamiento_TextChanged(txtOtroTiempoEstacionamiento, null);
                        }
                        else
                        {
                            // An empty result leaves ConfMunicipio null, so validation keeps
                            // blocking the purchase.
                            await DisplayAlert("Error", "Ha ocurrido un error inesperado, intentelo de nuevo.", "Aceptar");
                        }

                    }
                    else
                    {
                        await DisplayAlert("Error", JR.Error, "Aceptar");
                    }
                }
                catch (Exception exc)
                {
                    await DisplayAlert("Error", "Ocurrió un problema al obtener los datos, intentelo nuevamente... " + exc.Message, "Aceptar");
                }
            }
            else
            {
                await DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
            }
        }

        private void cmbMunicipio_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing first makes validation refuse a purchase until the new municipality's
            // configuration has loaded.
            ConfMunicipio = null;
            if (cmbMunicipio.SelectedIndex != -1)
            {
                // GetConfigMunicipio is async void and not awaited, so this handler returns before
                // the configuration is set.
                GetConfigMunicipio(cmbMunicipio.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// With unit "hr" the time counts in hours at CostroHr per hour: 2 at a rate of 12 gives
        /// 24. Any other unit treats the time as minutes at CostroHr/60 each: 30 at a rate of 12
        /// gives 30 × 0.2 = 6. Throws if ConfMunicipio is null.
        /// </summary>
        private double CalculaCostoEstacionamiento(double tiempo)
        {
            double costo = 0;

            if (ConfMunicipio.Unidad == "hr")
            {
                costo = tiempo * Convert.ToDouble(ConfMunicipio.CostroHr);
            }
            else
            {
                costo = tiempo * (Convert.ToDouble(ConfMunicipio.CostroHr) / 60);
            }

            return costo;
        }

        private void txtOtroTiempoEstacionamiento_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text leaves the previous cost and label unchanged.
            if (!string.IsNullOrEmpty(txtOtroTiempoEstacionamiento.Text))
            {
                try
                {
                    // With the minutes example above, "30" produces "$6.00". A non-integer entry,
                    // or a null configuration before it loads, throws into the empty catch,
                    // keeping the previous CostoMonedero.
                    CostoMonedero = CalculaCostoEstacionamiento(int.Parse(txtOtroTiempoEstacionamiento.Text.Trim()));
                    lblCostoEstacionamiento.Text = "$" + CostoMonedero.ToString("F2");
                }
                catch { }
            }
        }

        /// <summary>
        /// Leaves the purchase page once card payment is done; PopAsync is not awaited.
        /// </summary>
        public void UpdateAfterCardPayment()
        {
            Navigation.PopAsync();
        }
    }
}
