/*
 * Drives the parking form: it checks the chosen state, municipality, plate, payment method and
 * duration, posts the parking request, and keeps the pickers, cost label and balance panel in step
 * with what the user picks. The loaders GetEstados, GetMunicipios, GetVehiculos and
 * GetSaldoMonedero each post a JSON body carrying App.apiPass through APIConnection. They read the
 * reply through ResponseHandler or an anonymous template and fill list fields or labels, showing
 * ProcessingIndicator while they wait. After a successful request the selections are saved both to
 * Application.Current.Properties and to the Last* fields, and SetDefaultParking applies those
 * fields again whenever a list is loaded. IsCustomTime decides whether the duration comes from the
 * picker or the free-text entry, and CostoEstacionamiento is recalculated on each duration change
 * and sent with the request.
 */
using Newtonsoft.Json;
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using CalmeTro.TypesClasses;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro.BackPages
{
    public partial class Estacionarse : ContentPage
    {
        #region Progress Circle

       

        /// <summary>
        /// Passes the total seconds (TiempoMaximoEst, cut to int) and the seconds left
        /// (TiempoRestanteEst) to progressUtils.getSweepAngle, then hands that angle to
        /// animateProgress. CheckParking calls this once it has found an active parking.
        /// </summary>
        private void initiateProgressUpdate()
        {
            animateProgress(progressUtils.getSweepAngle(Convert.ToInt32(TiempoMaximoEst), TiempoRestanteEst));
        }



        private async void animateProgress(int progress)
        {
            await Task.Delay(3);
        }

        /// <summary>
        /// Invalidating the surface leads to OnCanvasViewPaintSurfaceAsync, which redraws the gauge
        /// from the current timing fields. The null check stops this from throwing while the canvas
        /// view does not exist.
        /// </summary>
        private void sliderValueChanged(object sender, ValueChangedEventArgs args)
        {
            // Be sure to invalidate the surface (so we get the PaintSurface event)
            if (canvas != null)
                canvas.InvalidateSurface();
        }

        #endregion

        /// <summary>
        /// Runs the validation gates first, then builds the request and posts it to
        /// SetParkingEndPoint. Card payments take a separate path that opens a payment popup and
        /// returns early. Other methods show the server message, save the selections and finally
        /// call CheckParking so the page switches to the active-parking panels.
        /// </summary>
        private async void btnEstacionarse_Clicked(object sender, EventArgs e)
        {

            // ValidarFieldsEstacionarse has already shown its own alert when it returns false, so
            // the handler just stops here.
            if(! await ValidarFieldsEstacionarse()) { return; }

            // The welcome-bonus method adds one more gate: the plate must pass
            // ValidarBonoMatricula before anything is sent.
            if (cmbFormaPago.SelectedItem.ToString().ToUpper() == "BONO BIENVENIDA")
            {
                if( ! await ValidarBonoMatricula(this.txtMatricula.Text)) {  return; }
            }

            if (cmbFormaPago.SelectedItem.ToString() == "Tarjeta De Crédito")
            {
                
                // Checks that an email is present for this payment label; the alert is shown
                // inside ValidarPagoTarjeta.
                if (!ValidarPagoTarjeta()) {  return;  }
            }
            // The button stays disabled while the request is in flight so repeated taps cannot
            // send it twice. Every exit path below turns it back on.
            btnEstacionarse.IsEnabled =false;

            String matricula = this.txtMatricula.Text.Trim();

            String tiempo_estacionamientoStr;

            if(!IsCustomTime) {
                // Picker items look like "15 Minutos" or "2 Horas", so the first space-separated
                // token ("15" or "2") is sent as text. It counts in the unit given by
                // App.MunicipioConf.Unidad.
                tiempo_estacionamientoStr = this.txtTiempoEstacionamiento.SelectedItem.ToString().Split(' ')[0].Trim();
            }
            else
            {
                // The typed value has already had '-', '.' and ',' removed by
                // txtOtroTiempoEstacionamiento_TextChanged and was parsed as an int by the
                // validation.
                tiempo_estacionamientoStr =this.txtOtroTiempoEstacionamiento.Text.Trim();
            }
            // Becomes true only on the success branch, so CheckParking at the end runs only after
            // a parking was accepted.
            bool estacionado = false;
            ProcessingIndicator.IsVisible = true;
            // The body has apiPass at the top and a data object with the user id, account email,
            // municipality, plate, time, unit, computed cost and payment method. TipoPago.Email
            // takes the email entry, which DisplayDatosPagoTarjeta fills with the user's email.
            var data = new StringContent(JsonConvert.SerializeObject(new
            {
                apiPass = App.apiPass,
                data = new
                {
                    Id_usuariof = App.Usuario.Id_usuariof,
                    Correo = App.Usuario.Correo,
                    Municipio = cmbMunicipio.SelectedItem.ToString(),
                    Matricula = matricula,
                    TiempoEstacionamiento = tiempo_estacionamientoStr,
                    Unidad = App.MunicipioConf.Unidad,
                    CostoEstacionamiento = CostoEstacionamiento,
                    FormaPago = cmbFormaPago.SelectedItem.ToString(),
                    TipoPago = new { Email = txtEmail.Text }
                }
            }));
            var Connection = new APIConnection(App.URL+ this.SetParkingEndPoint);
            // GetData posts the content. Its outcome is read afterwards from Connection.Error,
            // Connection.Response and Connection.ErrorMessage.
            await Connection.GetData(data);
            if (!Connection.Error)
            {
                try
                {
                    var Result = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    // An empty Error in the ResponseHandler means the server accepted the request.
                    if (string.IsNullOrEmpty(Result.Error))
                    {
                        if (cmbFormaPago.SelectedItem.ToString() == "Tarjeta De Crédito/Débito")
                        {
                            // The anonymous object is only a template that gives
                            // DeserializeAnonymousType the shape of ResponseBody[0], which is
                            // Mensaje with URL and Referencia.
                            var Urlqr = new { Mensaje = new { URL = "", Referencia = "" } };
                            var Red = JsonConvert.DeserializeAnonymousType(Result.ResponseBody[0].ToString(), Urlqr);
                            // The payment reference is kept in a page field, and the URL is handed
                            // to the popup together with this page.
                            ReferenciaPagoTarjeta = Red.Mensaje.Referencia;

                            // The popup push is not awaited. The form is unlocked at once and the
                            // handler returns without saving the Last* values or calling
                            // CheckParking.
                            PopupNavigation.Instance.PushAsync(new PagoTarjetaPopUp(Red.Mensaje.URL, this), true);
                            ProcessingIndicator.IsVisible = false;
                            btnEstacionarse.IsEnabled = true;
                            return;
                        }
                        // Non-card methods use the common response shape. Only the first entry's
                        // Mensaje is shown to the user.
                        var respuesta = Result.ParseJSONToCommonResponse(Result.ResponseBody,this);
                        if (respuesta.Count > 0)
                        {
                            await DisplayAlert("Información", respuesta[0].Mensaje, "Aceptar");
                            btnMasEstacionamiento.IsVisible = false;
                            estacionado = true;
                            // Each selection is written twice: to Application.Current.Properties,
                            // which the constructor reads on the next visit, and to the matching
                            // Last* field, which SetDefaultParking uses right away.
                            Application.Current.Properties["LastEstadoParking"]= cmbEstado.SelectedItem.ToString();
                            LastEstado = cmbEstado.SelectedItem.ToString();
                            Application.Current.Properties["LastMunicipioParking"] = cmbMunicipio.SelectedItem.ToString();
                            LastMunicipio = cmbMunicipio.SelectedItem.ToString();
                            Application.Current.Properties["LastVehiculoParking"] = txtMatricula.Text;
                            LastVehiculo = txtMatricula.Text;
                            Application.Current.Properties["LastFormaPagoParking"] = cmbFormaPago.SelectedItem.ToString();
                            LastFormaPago = cmbFormaPago.SelectedItem.ToString();
                            // The duration is saved only when it came from the picker. A custom
                            // typed time leaves the earlier LastTiempo in place.
                            if (txtTiempoEstacionamiento.SelectedItem != null)
                            {
                                Application.Current.Properties["LastTiempoParking"] = txtTiempoEstacionamiento.SelectedItem.ToString();
                                LastTiempo = txtTiempoEstacionamiento.SelectedItem.ToString();
                            }
                        }
                        ProcessingIndicator.IsVisible = false;
                        btnEstacionarse.IsEnabled = true;

                    }
                    else
                    {
                        // On a server-side error the form is unlocked before the alert, and the
                        // method returns without calling CheckParking.
                        ProcessingIndicator.IsVisible = false;
                        btnEstacionarse.IsEnabled = true;
                        await DisplayAlert("",Result.Error, "Aceptar");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Covers a reply that does not deserialise into the expected shapes. The
                    // exception text is added to the alert.
                    ProcessingIndicator.IsVisible = false;
                    btnEstacionarse.IsEnabled = true;
                    await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo "+ex.Message, "Aceptar");

                }

            }
            else
            {
                ProcessingIndicator.IsVisible = false;
                btnEstacionarse.IsEnabled = true;
                await DisplayAlert("Error", "Hubo errores "+Connection.ErrorMessage, "Aceptar");
            }
            // Reached after success, after a caught exception and after a connection error. Only
            // the success path leaves estacionado true and reloads the parking state.
            ProcessingIndicator.IsVisible = false;
            btnEstacionarse.IsEnabled = true;
            if (estacionado) { CheckParking();}
        }

        /// <summary>
        /// Posts only apiPass and adds each returned Estado to ListaEstados. When the connection
        /// fails, it still runs ParseJSONToEstados on a new ResponseHandler's ResponseBody and adds
        /// whatever that returns. If an exception occurs, cmbEstado is bound to the empty local
        /// list instead. After a normal run it binds ListaEstados and calls SetDefaultParking so
        /// LastEstado is reselected.
        /// </summary>
        private async void GetEstados()
        {
            var est = new List<string>();
            try 
            {  
                ProcessingIndicator.IsVisible = true;
                var data = new StringContent(JsonConvert.SerializeObject(new { apiPass = App.apiPass }));
                var Connection = new APIConnection(App.URL+EndPointGetEstados);
                await Connection.GetData(data);
                if (!Connection.Error)
                {
                    var Result = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    var resultado = Result.ParseJSONToEstados(Result.ResponseBody,this);

                    for (int i = 0; i < resultado.Count; i++)
                    {
                        ListaEstados.Add(resultado[i].Estado);
                    }
                }
                else
                {
                    ResponseHandler Result = new ResponseHandler();
                   
                    var resultado = Result.ParseJSONToEstados(Result.ResponseBody, this);

                    for (int i = 0; i < resultado.Count; i++)
                    {
                        ListaEstados.Add(resultado[i].Estado);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "No se puede procesar la operación, intentelo mas tarde", "Aceptar");
                this.cmbEstado.ItemsSource = est;
                ProcessingIndicator.IsVisible = false;
                return;
            }
            this.cmbEstado.ItemsSource = ListaEstados;
            SetDefaultParking();
            ProcessingIndicator.IsVisible = false;
            return;

        }


        /// <summary>
        /// Runs with an event-handler signature and reloads municipalities for the selected state.
        /// ListaMunicipios is replaced by a new list on each call, so names from an earlier state
        /// do not remain.
        /// </summary>
        private async void GetMunicipios(object sender, EventArgs args)
        {
            ProcessingIndicator.IsVisible = true;
            var estadoSelected = cmbEstado.SelectedItem.ToString();
            // An empty state name skips the whole load.
            if (!estadoSelected.Equals(""))
            {
                try
                {
                    ListaMunicipios = new List<string>();
                    // The request carries the selected state name under data.Estado.
                    var data = new StringContent(JsonConvert.SerializeObject(new { apiPass = App.apiPass, data = new { Estado = estadoSelected } }));
                    var Connection = new APIConnection(App.URL + EndPointGetMunicipios);
                    await Connection.GetData(data);
                    if (!Connection.Error)
                    {
                        var Result = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                        var resultado = Result.ParseJSONToMunicipios(Result.ResponseBody,this);
                        for (int i = 0; i < resultado.Count; i++)
                        {
                            ListaMunicipios.Add(resultado[i].Municipio);
                        }

                    }
                    else
                    {
                        ResponseHandler Result = new ResponseHandler();
                        // When the connection fails, the same parse is applied to a new
                        // ResponseHandler's ResponseBody, as in GetEstados.
                        var resultado = Result.ParseJSONToMunicipios(Result.ResponseBody, this);
                        for (int i = 0; i < resultado.Count; i++)
                        {
                            ListaMunicipios.Add(resultado[i].Municipio);
                        }
                    }
                }
                catch (Exception e)
                {
                    await DisplayAlert("Error", "No se puede procesar la operación, intentelo mas tarde", "Aceptar");

                    // If an exception occurs, the picker is bound to whatever entries were added
                    // before it was thrown.
                    this.cmbMunicipio.ItemsSource = ListaMunicipios;
                    ProcessingIndicator.IsVisible = false;
                    return;
                }

                this.cmbMunicipio.ItemsSource = ListaMunicipios;
                // Applies LastMunicipio now that the municipality list exists.
                SetDefaultParking();
                ProcessingIndicator.IsVisible = false;
            
            }
            return;
        }

        /// <summary>
        /// Loads the user's vehicles into ListaVehiculos as "plate ~ model" strings.
        /// cmbVehiculo_SelectedIndexChanged and SetDefaultParking split on '~' to get the plate
        /// back.
        /// </summary>
        private async void GetVehiculos()
        {
            ProcessingIndicator.IsVisible = true;
            var data = new StringContent(JsonConvert.SerializeObject(new { apiPass = App.apiPass, data = new { Id_usuariof = App.Usuario.Id_usuariof, Correo = App.Usuario.Correo } }));
            var Connection = new APIConnection(App.URL + this.GetVehiculosEndPoint);
            await Connection.GetData(data);
            if (!Connection.Error)
            {
            
                try
                {
                    var Result = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    if (string.IsNullOrEmpty(Result.Error))
                    {
                        ObservableCollection<Vehiculo> respuesta = Result.ParseJSONToVehiculos(Result.ResponseBody,this);
                        // The list is cleared before refilling, so a repeated call does not
                        // duplicate entries.
                        this.ListaVehiculos.Clear();
                        for (int i = 0; i < respuesta.Count; i++)
                        {
                            ListaVehiculos.Add(respuesta[i].Matricula + " ~ " + respuesta[i].Modelo);
                        }

                        ProcessingIndicator.IsVisible = false;
                    }
                    else
                    {
                        ProcessingIndicator.IsVisible = false;
                        await DisplayAlert("Error", Result.Error, "Aceptar");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    ProcessingIndicator.IsVisible = false;
                    await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo "+ ex.Message, "Aceptar");

                }

            }
            else
            {
                ProcessingIndicator.IsVisible = false;
                await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
            }

            // The picker is bound on every path, including errors, where it keeps whatever the
            // list held before.
            cmbVehiculo.ItemsSource = ListaVehiculos;
        }


        /// <summary>
        /// Checks fields in a fixed order (state, municipality, plate, payment method, duration)
        /// and shows an alert for the first problem before returning false. In picker mode the
        /// result depends only on the first token of the selected item; for example "30 Minutos"
        /// gives 30 and returns true. In custom mode the text must be present and parse to a
        /// positive int. Text that is not numeric throws FormatException, which the catch turns
        /// into a generic alert and false.
        /// </summary>
        private async Task<bool> ValidarFieldsEstacionarse()
        {

            try
            {
                if (cmbEstado.SelectedIndex==-1)
                {
                    await DisplayAlert("Error", "Para continuar seleccione el Estado", "Aceptar");
                    return false;
                }

                if (cmbMunicipio.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Seleccione un Municipio", "Aceptar");
                    return false;
                }
                if (string.IsNullOrEmpty(txtMatricula.Text) || string.IsNullOrWhiteSpace(txtMatricula.Text))
                {
                    await DisplayAlert("Error", "Ingrese una matrícula para activar estacionamiento.\r\n Si cuenta con vehiculos asociados, seleccionelo desde el botón de la derecha", "Aceptar");

                    return false;
                }

                if (cmbFormaPago.SelectedIndex == -1)
                {
                    await DisplayAlert("Error", "Seleccione cómo se realizará su pago", "Aceptar");

                    return false;
                }

                
                // The picker branch returns in both cases, so the custom-time checks below run
                // only when IsCustomTime is true.
                if (txtTiempoEstacionamiento.SelectedIndex == -1 && !IsCustomTime)
                {

                    await DisplayAlert("Error", "Seleccione cuánto tiempo estará estacionado", "Aceptar");

                    return false;
                }
                else if(txtTiempoEstacionamiento.SelectedIndex != -1 && !IsCustomTime)
                {
                    // The first word of the item is the number, as in "2 Horas" giving 2.
                    int minutos = Int32.Parse(txtTiempoEstacionamiento.SelectedItem.ToString().Split(' ')[0].Trim());
                    if (minutos <= 0)
                    {
                        await DisplayAlert("Error", "El tiempo de estacionamiento debe ser un valor mayor que cero", "Aceptar");
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                


                if (txtOtroTiempoEstacionamiento.Text == "" || txtOtroTiempoEstacionamiento.Text == null)
                {
                    // An empty entry only fails when custom mode is on.
                    if (IsCustomTime)
                    {
                        await DisplayAlert("Error", "Indique cuánto tiempo estará estacionado", "Aceptar");
                        return false;
                    }
                    
                }

                if (txtOtroTiempoEstacionamiento.Text != null || txtOtroTiempoEstacionamiento.Text != "")
                {
                    if (IsCustomTime)
                    {
                        // For example "0" is rejected with the greater-than-zero alert, while "45"
                        // passes.
                        int minutos = Int32.Parse(txtOtroTiempoEstacionamiento.Text.Trim());
                        if (minutos <= 0)
                        {
                            await DisplayAlert("Error", "El tiempo de estacionamiento debe ser un valor mayor que cero", "Aceptar");
                            return false;
                        }
                        else
                        {
                            return true;
                        }

                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Lo sentimos, ha ocurrido un error, intentelo de nuevo", "Aceptar"); 
                return false;
            }

        }


        /// <summary>
        /// Requires an email only for the exact label "Tarjeta De Crédito". DisplayAlert is not
        /// awaited, so false is returned while the alert is still showing, and focus moves to the
        /// email entry.
        /// </summary>
        private bool ValidarPagoTarjeta()
        {
            if (cmbFormaPago.SelectedIndex != -1)
            {
                if(cmbFormaPago.SelectedItem.ToString() == "Tarjeta De Crédito" && string.IsNullOrEmpty(txtEmail.Text))
                {
                    DisplayAlert("", "Para hacer su pago con tarjeta ingrese un correo electrónico", "Aceptar");
                    txtEmail.Focus();
                    return false;
                }
                
            }
            return true;
        }

        /// <summary>
        /// Switches between the duration picker and the free-text entry and updates IsCustomTime.
        /// Leaving custom mode also clears the typed text and sets the cost label to
        /// CalculaCostoEstacionamiento(0), shown without the "$" format used elsewhere.
        /// </summary>
        private void btnTiempoManual_Clicked(object sender, EventArgs e)
        {

            if (IsCustomTime)
            {
                txtOtroTiempoEstacionamiento.IsVisible = false;
                lblLeyendaTiempoEstacionamiento.IsVisible = false;
                txtTiempoEstacionamiento.IsVisible = true;
                IsCustomTime = false;
                txtOtroTiempoEstacionamiento.Text = string.Empty;
                lblCostoEstacionamiento.Text = CalculaCostoEstacionamiento(0).ToString();
            }
            else
            {
                txtOtroTiempoEstacionamiento.IsVisible = true;
                lblLeyendaTiempoEstacionamiento.IsVisible = true;
                txtTiempoEstacionamiento.IsVisible = false;
                IsCustomTime = true;
            }
        }

        /// <summary>
        /// The constructor also attaches this to Unfocused and Completed. Each pass removes only
        /// the first '-', '.' and ','. Because assigning Text raises TextChanged again, the nested
        /// calls remove the rest; for example "1.5" becomes "15" and is priced as 15 units.
        /// </summary>
        private void txtOtroTiempoEstacionamiento_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtOtroTiempoEstacionamiento.Text))
            {
                if (txtOtroTiempoEstacionamiento.Text.IndexOf('-') != -1)
                {
                    txtOtroTiempoEstacionamiento.Text = txtOtroTiempoEstacionamiento.Text.Remove(txtOtroTiempoEstacionamiento.Text.IndexOf('-'), 1);
                }
                if (txtOtroTiempoEstacionamiento.Text.IndexOf('.') != -1)
                {
                    txtOtroTiempoEstacionamiento.Text = txtOtroTiempoEstacionamiento.Text.Remove(txtOtroTiempoEstacionamiento.Text.IndexOf('.'), 1);
                }
                if (txtOtroTiempoEstacionamiento.Text.IndexOf(',') != -1)
                {
                    txtOtroTiempoEstacionamiento.Text = txtOtroTiempoEstacionamiento.Text.Remove(txtOtroTiempoEstacionamiento.Text.IndexOf(','), 1);
                }
                if (txtOtroTiempoEstacionamiento.Text.Length > 0)
                {
                    try
                    {
                        // When Int32.Parse throws, for example on a value too large for an int,
                        // the error is ignored and the previous CostoEstacionamiento and label
                        // stay.
                        CostoEstacionamiento = CalculaCostoEstacionamiento(Int32.Parse(txtOtroTiempoEstacionamiento.Text.Trim()));
                        lblCostoEstacionamiento.Text = "$" + CostoEstacionamiento.ToString("F2");
                    }
                    catch
                    {
                    }
                    

                }
            }
        }

        private void btnShowVehiculos_Clicked(object sender, EventArgs e)
        {
            // Focusing the hidden vehicle picker opens its list, so a button can stand in for the
            // picker.
            cmbVehiculo.Focus();
        }

        /// <summary>
        /// For an item such as "ABC123 ~ Sedan", the text before '~' is trimmed and copied into
        /// txtMatricula. The index is then reset to -1 so the same vehicle can be chosen again.
        /// That reset raises this handler again, and the -1 check ignores that call.
        /// </summary>
        private void cmbVehiculo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbVehiculo.SelectedIndex != -1)
            {
                var itemSeleccionado = cmbVehiculo.SelectedItem.ToString();
                if (!itemSeleccionado.Equals("") && cmbVehiculo.ItemsSource.Count > 0)
                {
                    var array = itemSeleccionado.Split('~');

                    this.txtMatricula.Text = array[0].Trim();
                    cmbVehiculo.SelectedIndex = -1;
                }
                else
                {
                    this.txtMatricula.Text = "";
                }

            }
        }

        /// <summary>
        /// Posts the user id and municipality and reads the reply through an anonymous template
        /// shaped as ResponseBody.SaldoMonedero plus Error. On success the balance label is
        /// coloured by whether Saldo is zero, and the unit label comes from ShortPrintableUnidad. A
        /// null Error in the reply makes ToString throw, which lands in the generic catch.
        /// </summary>
        private async void GetSaldoMonedero(string Municipio)
        {
            ProcessingIndicator.IsVisible = true;
            var data = new StringContent(JsonConvert.SerializeObject(new { apiPass = App.apiPass, data = new { Id_usuariof = App.Usuario.Id_usuariof, Municipio = Municipio } }));
            var Connection = new APIConnection(App.URL + this.GetSaldoMonederoEndPoint);
            await Connection.GetData(data);
            if (!Connection.Error)
            {

                try
                {
                    var saldoMonederoVacio = new { SaldoMonedero = new SaldoMonedero() };
                  
                    var Red = new { ResponseBody = saldoMonederoVacio, Error = "" };
                    var response = JsonConvert.DeserializeAnonymousType(Connection.Response, Red);

                    string Error = response.Error.ToString();

                    if (string.IsNullOrEmpty(Error))
                    {

                        SaldoMonedero saldoMonedBServer = response.ResponseBody.SaldoMonedero;
                        lblSaldoMonedero.Text = saldoMonedBServer.Saldo.ToString();
                        if (saldoMonedBServer.Saldo == 0)
                        {
                            lblSaldoMonedero.TextColor = Color.Red;
                        }
                        else
                        {
                            lblSaldoMonedero.TextColor = Color.Green;

                        }

                        lblUnidadesSaldoMonedero.Text = saldoMonedBServer.ShortPrintableUnidad();
                        ProcessingIndicator.IsVisible = false;
                        // A successful balance load also hides the extend-parking button.
                        btnMasEstacionamiento.IsVisible = false;
                    }
                    else
                    {

                        ProcessingIndicator.IsVisible = false;
                        await DisplayAlert("Error", Error, "Aceptar");
                        return;
                    }
                }
                catch (Exception ex)
                {

                    ProcessingIndicator.IsVisible = false;
                    await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo "+ex.Message, "Aceptar");

                }

            }
            else
            {
                ProcessingIndicator.IsVisible = false;
                await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
            }
        
        }

        /// <summary>
        /// Acts only when the switch is turned on and a plate has been typed. "Ahora" opens
        /// VehiculoPopUp with the plate entry and the switch itself; the other answer calls
        /// GuardarDatosVehiculo directly.
        /// </summary>
        private async void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (this.txtMatricula.Text != "" && this.swthGuardarVehiculo.IsToggled)
            {
                var confirmar = await DisplayAlert("Acción Requerida", "¿Desea agregar la información de su vehículo ahora?\r\nPuede hacerlo tambien desde la sección de Vehículos.", "Ahora", "Más Tarde");
                if (confirmar)
                {
                    await PopupNavigation.PushAsync(new VehiculoPopUp(this.txtMatricula, this.swthGuardarVehiculo), true);
                }
                else
                {
                    GuardarDatosVehiculo();
                }

            }
        }

        private void btnCancelarEstacionamiento_Clicked(object sender, EventArgs e)
        {
            // Going back to the info panel only makes sense with an active parking; without one
            // the tap does nothing.
            if (TieneEstacionamiento)
            {

                this.PanelEstacionarse.IsVisible = false;
                this.PanelInfoEstacionado.IsVisible = true;
            }

        }

        /// <summary>
        /// Adjusts the form to the chosen payment method. The card option prefills the email and
        /// renames the submit button. Wallet time loads the balance for the selected municipality,
        /// or the user's own when none is selected. The welcome bonus shows the bonus balance and
        /// checks the current plate at once.
        /// </summary>
        private async void cmbFormaPago_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            if (cmbFormaPago.SelectedItem.ToString() == "Tarjeta De Crédito/Débito")
            {
                
                DisplayDatosPagoTarjeta();
                btnEstacionarse.Text = "Pagar Estacionamiento";
                
            }
            else
            {

                panelDatosPagoTarjeta.IsVisible = false;
                btnEstacionarse.Text = "Iniciar Estacionamiento";
            }

            if (cmbFormaPago.SelectedItem.ToString() == "Tiempo De Monedero")
            {
                String municipio = "";
                if (this.cmbMunicipio.SelectedIndex != -1)
                {
                    municipio = cmbMunicipio.SelectedItem.ToString();
                }
                else
                {
                    municipio = App.Usuario.Municipio;
                }
                GetSaldoMonedero(municipio);
                panelSaldoMonedero.IsVisible = true;
            }
            else
            {
                if (cmbFormaPago.SelectedItem.ToString().ToUpper() == "BONO BIENVENIDA")
                {
                    SetSaldoBono(Bono);
                    panelSaldoMonedero.IsVisible = true;
                    await ValidarBonoMatricula(txtMatricula.Text);
                }
                else
                {
                    panelSaldoMonedero.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Keeps the card panel hidden but copies the account email into txtEmail, which becomes
        /// TipoPago.Email in the parking request.
        /// </summary>
        public void DisplayDatosPagoTarjeta()
        {

            this.panelDatosPagoTarjeta.IsVisible = false;
            this.txtEmail.Text = App.Usuario.Correo;
        }

        /// <summary>
        /// Reopens the form on top of an active parking, restores the last selections and offers
        /// the cancel button to go back.
        /// </summary>
        private void btnMasEstacionamiento_Clicked(object sender, EventArgs e)
        {
            PanelInfoEstacionado.IsVisible = false;
            PanelEstacionarse.IsVisible = true;
            SetDefaultParking();
            btnCancelarEstacionamiento.IsVisible = true;
        }

        /// <summary>
        /// Prices the picked duration; "2 Horas" calls CalculaCostoEstacionamiento(2). The result
        /// is shown with "$" and two decimals. The null check covers the moment the item list is
        /// rebuilt.
        /// </summary>
        private void txtTiempoEstacionamiento_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (txtTiempoEstacionamiento.SelectedItem != null)
            {
                string[] selString = txtTiempoEstacionamiento.SelectedItem.ToString().Split(' ');
                CostoEstacionamiento = CalculaCostoEstacionamiento(Int32.Parse(selString[0].Trim()));

                lblCostoEstacionamiento.Text = "$"+CostoEstacionamiento.ToString("F2");
            }
        }

        /// <summary>
        /// A new municipality can have a different wallet balance and bonus, so both are reloaded.
        /// </summary>
        private void cmbMunicipio_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbMunicipio.SelectedIndex != -1)
            {
                GetSaldoMonedero(cmbMunicipio.SelectedItem.ToString());
                GetInfoBonoUsuario();
            }

        }

        /// <summary>
        /// Selects the item equal to LastFormaPago. The loop does not stop at the first match, so
        /// if several items match, the last one is selected.
        /// </summary>
        private void SetFormaPagoDefault()
        {
            if (this.cmbFormaPago.ItemsSource != null)
            {
                if (LastFormaPago != "")
                {
                    for (int i = 0; i < cmbFormaPago.ItemsSource.Count; i++)
                    {
                        if (cmbFormaPago.ItemsSource[i].ToString() == LastFormaPago)
                        {
                            cmbFormaPago.SelectedIndex = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reapplies every Last* value to its picker, and each loader calls it again so a list that
        /// arrives late still gets its selection. Setting SelectedIndex raises the pickers' change
        /// handlers. For example, a restored municipality reloads the balance and bonus, and a
        /// restored vehicle copies its plate and resets the picker. Vehicles are matched on the
        /// part before '~'. Any exception is swallowed, so the pickers handled before the failure
        /// keep their restored values.
        /// </summary>
        private void SetDefaultParking()
        {
            try
            {
                if (this.cmbEstado.ItemsSource != null)
                {
                    for (int i = 0; i < cmbEstado.ItemsSource.Count; i++)
                    {
                        if (cmbEstado.ItemsSource[i].ToString() == LastEstado)
                        {
                            cmbEstado.SelectedIndex = i;
                        }

                    }
                }
                if (this.cmbMunicipio.ItemsSource != null)
                {
                    for (int i = 0; i < cmbMunicipio.ItemsSource.Count; i++)
                    {
                        if (cmbMunicipio.ItemsSource[i].ToString() == LastMunicipio)
                        {
                            cmbMunicipio.SelectedIndex = i;
                        }
                    }
                }
                if (this.cmbVehiculo.ItemsSource != null)
                {
                    if(LastVehiculo != "")
                    {
                        for (int i = 0; i < cmbVehiculo.ItemsSource.Count; i++)
                        {
                            if (cmbVehiculo.ItemsSource[i].ToString().Split('~')[0].Trim() == LastVehiculo)
                            {
                                cmbVehiculo.SelectedIndex = i;
                            }
                        }
                    }
                }
                if (this.cmbFormaPago.ItemsSource != null)
                {
                    if (LastFormaPago != "")
                    {
                        for (int i = 0; i < cmbFormaPago.ItemsSource.Count; i++)
                        {
                            if (cmbFormaPago.ItemsSource[i].ToString() == LastFormaPago)
                            {
                                cmbFormaPago.SelectedIndex = i;
                            }
                        }
                    }
                }

                if (this.txtTiempoEstacionamiento.ItemsSource != null)
                {
                    if (LastTiempo != "")
                    {
                        for (int i = 0; i < txtTiempoEstacionamiento.ItemsSource.Count; i++)
                        {
                            if (txtTiempoEstacionamiento.ItemsSource[i].ToString() == LastTiempo)
                            {
                                txtTiempoEstacionamiento.SelectedIndex = i;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
            }
        }

        private void btnOtro_Clicked(object sender, EventArgs e)
        {
            // Opens the form from the parking info panel without calling SetDefaultParking, so the
            // current picker values stay as they are.
            this.PanelEstacionarse.IsVisible = true;
            this.PanelInfoEstacionado.IsVisible = false;
            btnCancelarEstacionamiento.IsVisible = true;


        }
    }
}
