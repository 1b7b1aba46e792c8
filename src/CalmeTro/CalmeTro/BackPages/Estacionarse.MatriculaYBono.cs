/*
 * Fills in the parking page's details and timer when a parking is tapped, cleans up typed license
 * plates, and saves a plate as a favorite vehicle. It also prices a stay and manages the user's
 * bonus: it loads the bonus, adds it to or removes it from the payment options, shows its balance
 * and binds a plate to it. The network methods all follow the same path: build an anonymous `{
 * token, data }` object, serialize it to JSON, post it through `APIConnection.GetData`, check
 * `Connection.Error`, then read an `Error` string from the reply. They share page fields: `Bono`
 * is set by `GetInfoBonoUsuario` and read later by `ValidarBonoMatricula` and `SetMatriculaBono`,
 * so the bonus must be loaded before a plate is checked against it or bound to it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalmeTro.BackPages {
    public partial class Estacionarse : ContentPage {

        private void EstacionamientosList_ItemTapped(object sender, ItemTappedEventArgs e) {
            // The tapped row is read back from `SelectedItem` and cast to `Parking`, so the list
            // must be bound to `Parking` objects.
            CalmeTro.ResponseHandlers.Parking Est = (CalmeTro.ResponseHandlers.Parking)EstacionamientosList.SelectedItem;
            
            lblMatriculaEstacionamiento.Text = "Activado para el vehículo " + Est.Matricula;
            // The es-MX culture gives Spanish day and month names, and the quoted literals add the
            // connecting words. A parking on a Monday in March would read "lunes 04 de marzo de
            // …".
            this.lblFechaActivacion.Text = Est.FechaEstacionamiento.ToString("dddd dd \"de\" MMMM \"de\" yyyy", new System.Globalization.CultureInfo("es-MX"));
            lblMunicipioActivacion.Text = Est.Municipio;
            this.lblHoraActivacion.Text = Est.HoraInicio.ToString("dddd dd \"de\" MMMM \"de\" yyyy \"a las\" hh:mm tt", new System.Globalization.CultureInfo("es-MX"));
            this.lblHoraFinActivacion.Text = Est.HoraFin.ToString("dddd dd \"de\" MMMM \"de\" yyyy \"a las\" hh:mm tt", new System.Globalization.CultureInfo("es-MX"));
            // Only values above 1 take the plural, so a value of 1 or less shows "Hora". For
            // example, 2 shows "2 Horas".
            if (Est.TiempoComprado > 1) {
                this.lblTiempo.Text = Est.TiempoComprado.ToString() + " Horas";
            }
            else {
                this.lblTiempo.Text = Est.TiempoComprado.ToString() + " Hora";
            }
            TiempoDeEstacionamiento = Est.TiempoComprado;
            HoraInicioEstacionamiento = Est.HoraInicio;
            HoraFinEstacionamiento = Est.HoraFin;
            TieneEstacionamiento = true;
            // Converts the purchased hours to seconds. For example, 2 hours gives 2 * 60 * 60 =
            // 7200.
            TiempoMaximoEst = TiempoDeEstacionamiento * 60 * 60;
            this.RunTimer();
            this.PanelInfoEstacionado.IsVisible = true;
        }

        private void TextToUpper(object Sender, EventArgs Args) {
            var entry = (Entry)Sender;
            if(!string.IsNullOrEmpty(entry.Text)) {
                entry.Text = entry.Text.ToUpper();

                // Each picker item is split on '~' and its first part is trimmed and compared with
                // the plate, so items are expected to start with the plate. The "add to my
                // vehicles" panel is shown only when no item matches.
                bool Existe = false;
                if (cmbVehiculo.ItemsSource.Count > 0) {
                    for (int i = 0; i < cmbVehiculo.ItemsSource.Count; i = i + 1) {
                        var VehiculoData = cmbVehiculo.ItemsSource[i].ToString().Split('~');
                        // The match is checked before the separators below are removed, so a typed
                        // "ABC-123" does not yet equal a stored "ABC123".
                        if (txtMatricula.Text == VehiculoData[0].Trim()) {
                            Existe = true;
                        }
                    }
                    panelAgregarAVehiculos.IsVisible = !Existe;
                }
                else {
                    if (!string.IsNullOrEmpty(entry.Text) || !string.IsNullOrWhiteSpace(entry.Text)) {
                        panelAgregarAVehiculos.IsVisible = true;
                    }
                }
                // Each check removes only the first occurrence of its character, so one call turns
                // "A-B-C" into "AB-C". The four checks together turn "abc-12 3" into "ABC123".
                if (entry.Text.IndexOf('-') != -1) {
                    entry.Text = entry.Text.Remove(entry.Text.IndexOf('-'), 1);
                }
                if (entry.Text.IndexOf('.') != -1) {
                    entry.Text = entry.Text.Remove(entry.Text.IndexOf('.'), 1);
                }
                if (entry.Text.IndexOf(',') != -1) {
                    entry.Text = entry.Text.Remove(entry.Text.IndexOf(','), 1);
                }
                if (entry.Text.IndexOf(' ') != -1) {
                    entry.Text = entry.Text.Remove(entry.Text.IndexOf(' '), 1);
                }
            }
        }
        /// <summary>
        /// Alias, brand and sub-brand are sent empty, so only the plate in `txtMatricula` is
        /// stored. A connection failure, a server error and an unreadable reply all give the same
        /// message, which says parking can still be activated.
        /// </summary>
        private async void GuardarDatosVehiculo() {
            var Data = new { token = "12345", data = new { Id_Usuario = App.Usuario.Id_usuariof, CorreoUsuario = App.Usuario.Correo, Matricula = txtMatricula.Text, Alias = "", Marca = "", Submarca = "" }};
            StringContent jsonContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(Data));
            CalmeTro.Connections.APIConnection Connection = new CalmeTro.Connections.APIConnection(App.URL + SetVehiculoEndPoint);
            await Connection.GetData(jsonContent);
            if (!Connection.Error) {
                try {
                    var ResponseBody = Newtonsoft.Json.JsonConvert.DeserializeObject<CalmeTro.ResponseHandlers.ResponseHandler>(Connection.Response);
                    // An empty or missing `Error` field counts as success.
                    if (string.IsNullOrEmpty(ResponseBody.Error)) {
                        await DisplayAlert("Información", "Vehículo Guardado", "Aceptar");
                    }else{
                        await DisplayAlert("Información", "No pudimos agregar la matrícula a sus vehículos favoritos, esto NO impedirá que pueda activar su estacionamiento.", "Aceptar");
                    }
                }catch (Exception ex) {
                    await DisplayAlert("Información", "No pudimos agregar la matrícula a sus vehículos favoritos, esto NO impedirá que pueda activar su estacionamiento.", "Aceptar");
                }
            }else{
                await DisplayAlert("Información", "No pudimos agregar la matrícula a sus vehículos favoritos, esto NO impedirá que pueda activar su estacionamiento.", "Aceptar");
            }
        }
        /// <summary>
        /// When the unit is "hr", `tiempo` is taken as hours at the hourly rate. Otherwise `tiempo`
        /// is taken as minutes, priced at one sixtieth of the rate per minute. For example, at a
        /// rate of 12: 2 hours cost 24, and 30 minutes cost 30 * 12 / 60 = 6.
        /// </summary>
        private double CalculaCostoEstacionamiento(double tiempo) {
            double Costo = 0;
            if (App.MunicipioConf.Unidad == "hr") {
                Costo = tiempo * Convert.ToDouble(App.MunicipioConf.CostroHr);
            }else{
                Costo = tiempo * (Convert.ToDouble(App.MunicipioConf.CostroHr) / 60);
            }
            return Costo;
        }
        /// <summary>
        /// After a card payment, the page refreshes itself through `CheckParking`.
        /// </summary>
        public void UpdateAfterCardPayment() {
            CheckParking();
        }

        /// <summary>
        /// The bonus is looked up for the municipality picked in `cmbMunicipio`, or for the user's
        /// own municipality when nothing is picked. The reply is read into `Bono`, and the result
        /// drives whether the bonus shows up as a payment option. `ProcessingIndicator` is hidden
        /// on every exit path.
        /// </summary>
        public async void GetInfoBonoUsuario() {
            this.ProcessingIndicator.IsVisible = true;
            string Municipio = App.Usuario.Municipio;
            if(cmbMunicipio.SelectedIndex!=-1) {
                Municipio = cmbMunicipio.SelectedItem.ToString();
            }
            var Data = new { token = "12345", data = new { Id_Usuario = App.Usuario.Id_usuariof, municipio = Municipio } };
            StringContent jsonContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(Data));
            CalmeTro.Connections.APIConnection Connection = new CalmeTro.Connections.APIConnection(App.URL + GetInfoBonoEndPoint);
            await Connection.GetData(jsonContent);
            if(!Connection.Error) {
                try {
                    // This anonymous object only gives `DeserializeAnonymousType` the shape to
                    // read: `{ ResponseBody: { Bono }, Error }`.
                    var ResponseBody = new { ResponseBody = new { Bono = new CalmeTro.TypesClasses.BonoUsuario() }, Error = "" };
                    var Res = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(Connection.Response, ResponseBody);
                    string Error = Res.Error.ToString();
                    if(string.IsNullOrEmpty(Error)) {
                        Bono = Res.ResponseBody.Bono;
                        // A bonus with a positive balance is added to the payment options under
                        // its name. The loop keeps repeated calls from adding it twice.
                        if (Bono.Saldo > 0) {
                            bool Existe = false;
                            for (int i = 0; i < ListaFormasPago.Count; i++) {
                                if (ListaFormasPago[i].ToString() == Bono.NombreBono) {
                                    Existe = true;
                                    break;
                                }
                            }
                            if (!Existe) {
                                ListaFormasPago.Add(Bono.NombreBono);
                                // `ItemsSource` is assigned again so that `cmbFormaPago` picks up
                                // the changed list.
                                cmbFormaPago.ItemsSource = ListaFormasPago;
                            }
                        }else{
                            // A zero or negative balance removes the bonus name from the payment
                            // options if it is there.
                            bool Existe = false;
                            for (int i = 0; i < ListaFormasPago.Count; i++) {
                                if (ListaFormasPago[i].ToString() == Bono.NombreBono) {
                                    Existe = true;
                                    break;
                                }
                            }
                            if(Existe == true) {
                                ListaFormasPago.Remove(Bono.NombreBono);
                                cmbFormaPago.ItemsSource = ListaFormasPago;
                            }
                        }
                        // The default payment option is picked only after the list has been
                        // updated.
                        SetFormaPagoDefault();
                        this.ProcessingIndicator.IsVisible = false;
                        btnMasEstacionamiento.IsVisible = false;
                    }else {
                        this.ProcessingIndicator.IsVisible = false;
                        await DisplayAlert("Error", Error, "Aceptar");
                    }
                }
                catch (Exception ex) {
                    this.ProcessingIndicator.IsVisible = false;
                    await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo " + ex.Message, "Aceptar");
                }
            }else {
                this.ProcessingIndicator.IsVisible = false;
                await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
            }
        }
        /// <summary>
        /// A balance of exactly zero is shown in red, and any other value, including a negative
        /// one, in green.
        /// </summary>
        public void SetSaldoBono(CalmeTro.TypesClasses.BonoUsuario Bono) {
            lblSaldoMonedero.Text = Bono.Saldo.ToString() ;
            if(Bono.Saldo == 0) {
                lblSaldoMonedero.TextColor = Color.Red;
            }else {
                lblSaldoMonedero.TextColor = Color.Green;
            }
            lblUnidadesSaldoMonedero.Text = Bono.ShortPrintableUnidad();
        }

        /// <summary>
        /// Returns true when the bonus may be used with `Matricula`. An empty `Bono.Matricula`
        /// means no plate is bound yet. In that case the user is offered the given plate, and the
        /// result is true only if they accept here and in `SetMatriculaBono` and the server
        /// confirms.
        /// </summary>
        private async Task<bool> ValidarBonoMatricula( string Matricula) {
            if (Bono.Matricula == "") {
                // With no plate bound and none supplied, the check fails after the notice.
                if (string.IsNullOrEmpty(Matricula)) {
                    await DisplayAlert("Aviso Bono", "No ha asignado una Matrícula para usar con su Bono de Bienvenida, para poder usarlo debe indicar con que Matrícula se utilizará.", "Ok");
                    return false;
                }
                else {
                    if (await DisplayAlert("Aviso Bono", "No ha asignado una Matrícula para usar con su Bono de Bienvenida.\nDesea usar la Matrícula: " + Matricula, "Si", "No")) {
                        if ((await SetMatriculaBono(Matricula) == true)) {
                            //Regrezamos a la página para que termine lo que estaba haciendo...
                            return true;
                        }
                    }
                    return false;
                }
            }
            else {
                // Once a plate is bound, only an exact, case-sensitive match passes.
                if (Bono.Matricula != Matricula) {
                    await DisplayAlert("Aviso Bono", "La Matrícula seleccionada no corresponde a la Matrícula seleccionada para Bono", "Aceptar");
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Asks for a second confirmation, because the message says a bound plate cannot be
        /// changed. It then sends the bonus id, the plate and the municipality, chosen the same way
        /// as in `GetInfoBonoUsuario`. It returns true only when the reply has an empty `Error` and
        /// a non-empty `Mensaje`.
        /// </summary>
        public async Task<bool> SetMatriculaBono(string Matricula) {
            if(!await DisplayAlert("Confirmación", "Una vez que se asigna una matrícula para su Bono NO SE PODRÁ CAMBIAR.\n\r¿Está seguro de agregar la Matricula " + Matricula + " a su Bono?", "Si", "No")) {
                return false;
            }
            this.ProcessingIndicator.IsVisible = true;
            string Municipio = App.Usuario.Municipio;
            if (cmbMunicipio.SelectedIndex != -1) {
                Municipio = cmbMunicipio.SelectedItem.ToString();
            }
            var Data = new { token = "12345", data = new { Id_Usuario = App.Usuario.Id_usuariof, municipio = Municipio, Id_Bono = Bono.IdBono, Matricula = Matricula } };
            StringContent jsonContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(Data));
            CalmeTro.Connections.APIConnection Connection = new CalmeTro.Connections.APIConnection(App.URL + SetMatriculaEndPoint);
            await Connection.GetData(jsonContent);
            if (!Connection.Error) {
                try {
                    var ResponseBody = new { ResponseBody = new { Mensaje = "" }, Error = "" };
                    var Res = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(Connection.Response, ResponseBody);
                    string Error = Res.Error.ToString();
                    if (string.IsNullOrEmpty(Error)) {
                        if (Res.ResponseBody.Mensaje != "") {
                            await DisplayAlert("Aviso", Res.ResponseBody.Mensaje, "Aceptar");
                            // The bonus is reloaded so that `Bono` picks up the new plate. The
                            // call is not awaited, so the reload may still be running when this
                            // method returns. It shows and hides the indicator on its own.
                            GetInfoBonoUsuario();
                        }else {
                            await DisplayAlert("Error al asignar la Matrícula", "Ha ocurrido un error inesperado, intentelo de nuevo.", "Aceptar");
                        }
                        this.ProcessingIndicator.IsVisible = false;
                        btnMasEstacionamiento.IsVisible = false;
                        // A reply with no error but an empty message is still treated as a
                        // failure.
                        if(Res.ResponseBody.Mensaje != "") {
                            return true;
                        }
                        return false;
                    }
                    else {
                        this.ProcessingIndicator.IsVisible = false;
                        await DisplayAlert("Error", Error, "Aceptar");
                        return false;
                    }
                }
                catch (Exception ex) {
                    this.ProcessingIndicator.IsVisible = false;
                    await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo " + ex.Message, "Aceptar");
                    return false;
                }
            }
            else {
                this.ProcessingIndicator.IsVisible = false;
                await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
                return false;
            }
        }
    }
}
