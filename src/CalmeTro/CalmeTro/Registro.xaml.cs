/*
 * A Xamarin.Forms registration page loads the list of states from a remote API when it is built,
 * loads municipalities for the chosen state, and posts the new user's data to create an account.
 * The constructor resolves the XAML controls by name into fields, disables the register button and
 * starts the state request. Each request serializes an anonymous object with a fixed Header to
 * JSON, sends it through APIConnection and reads the reply through ResponseHandler. The
 * ProcessingIndicator layout is shown while a request runs. After a successful registration the
 * page records the registration and email in Application properties and opens Login.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using CalmeTro.ResponseHandlers;
using CalmeTro.Connections;
using Newtonsoft.Json;
using System.Net.Http;
using CalmeTro.TypesClasses;
using Plugin.DeviceInfo;

namespace CalmeTro {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Registro : ContentPage {
        /// <summary>
        /// Device id from CrossDeviceInfo; it is sent in the registration body so the account is
        /// tied to this device.
        /// </summary>
        private string IdDispositivo;
        Entry FieldNombre;
        Entry FieldApellidos;
        Entry FieldEmail;
        Entry FieldPassword;
        Entry FieldPassword2;
        /// <summary>
        /// Relative endpoint paths; each is appended to App.URL when an APIConnection is created.
        /// </summary>
        private string EndPointSetUser = "UsuarioFinal/api/Users/setUser";
        private string EndPointGetEstados = "UsuarioFinal/api/Estados/getEstados";
        private string EndPointGetMunicipios = "UsuarioFinal/api/Municipios/getMunicipios";
        Button BtnRegistrarse;
        Picker ComboEstado;
        Picker ComboMunicipio;
        /// <summary>
        /// State names collected from the state response and used as ComboEstado's ItemsSource.
        /// </summary>
        List<string> EstadosList;
        List<string> MunicipiosList;
        AbsoluteLayout Processing;
        /// <summary>
        /// State name captured before a municipality request; GetEstados reapplies it after loading
        /// states, and it starts as an empty string.
        /// </summary>
        String LastEstadoSelected;
        public Registro() {
            try {
                InitializeComponent();

                IdDispositivo = CrossDeviceInfo.Current.Id;

                Processing =
                    this.FindByName("ProcessingIndicator") as AbsoluteLayout;

                FieldNombre =
                    this.FindByName("txtNombre") as Entry;

                FieldApellidos =
                    this.FindByName("txtApellidos") as Entry;

                FieldEmail =
                    this.FindByName("txtEmail") as Entry;

                FieldPassword =
                    this.FindByName("txtPassword") as Entry;

                FieldPassword2 =
                    this.FindByName("txtPassword2") as Entry;

                ComboEstado =
                    this.FindByName("cmbEstado") as Picker;

                ComboMunicipio =
                    this.FindByName("cmbMunicipio") as Picker;

                BtnRegistrarse =
                    this.FindByName("btnRegistro") as Button;

                // The button stays disabled until the two password fields match, which is checked
                // in txtPassword2_Unfocused or ConfirmPassValidate.
                BtnRegistrarse.IsEnabled = false;
                EstadosList = new List<string>();
                LastEstadoSelected = "";
                MunicipiosList = new List<string>();
                // GetEstados is async void and is not awaited, so the constructor goes on while
                // the request runs, and exceptions raised after its first await never reach this
                // catch.
                GetEstados();
                BindingContext = new AppColors();
            } catch (Exception ex) {
                // Shows any setup failure. For example, if a FindByName lookup returns null, the
                // IsEnabled line throws and the failure ends up here.
                DisplayAlert("Error", ex.Message + " En " + ex.Source + " En la pila: " + ex.StackTrace, "Aceptar");
            }
        }

        /// <summary>
        /// Does nothing unless ValidateFields passes. It disables the button while the request is
        /// in flight so it cannot be submitted twice.
        /// </summary>
        async void RegistrarUsuario(object sender, EventArgs args) {
            if (ValidateFields()) {
                Processing.IsVisible = true;
                BtnRegistrarse.IsEnabled = false;
                ResponseHandler JSONResponse;
                List<CommonResponse> ParsedResponse;
                try {

                    // SelectedItem.ToString() cannot be null here because ValidateFields has
                    // already rejected empty state and municipality selections.
                    var data = new {
                        Header = "12345",
                        Body = new {
                            Nombre = FieldNombre.Text,
                            Apellidos = FieldApellidos.Text,
                            Email = FieldEmail.Text,
                            Password = FieldPassword.Text,
                            Municipio = ComboMunicipio.SelectedItem.ToString(),
                            Estado = ComboEstado.SelectedItem.ToString(),
                            IdDispositivo = IdDispositivo
                        }
                    };
                    APIConnection Connection =
                        new APIConnection(App.URL + EndPointSetUser);
                    // GetData sends the JSON as StringContent; the outcome is read afterwards from
                    // Connection.Error and Connection.Response.
                    await Connection.GetData(new StringContent(JsonConvert.SerializeObject(data)));
                    if (!Connection.Error) {
                        JSONResponse =
                            JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    }
                    else {
                        // On a connection error an empty ResponseHandler is used, so the parsing
                        // below still runs on it.
                        JSONResponse = new ResponseHandler();
                    }
                } catch {
                    // Any exception restores the indicator and button and returns before parsing.
                    Processing.IsVisible = false;
                    await DisplayAlert("Error", "No se pudo realizar la operación, intentelo nuevamente", "Aceptar");
                    BtnRegistrarse.IsEnabled = true;
                    return;
                }
                ParsedResponse =
                    JSONResponse.ParseJSONToCommonResponse(JSONResponse.ResponseBody, this);
                Processing.IsVisible = false;
                BtnRegistrarse.IsEnabled = true;
                // Success needs at least one parsed response and an empty Error; only the first
                // element's Mensaje is shown.
                if (ParsedResponse.Count > 0 && String.IsNullOrEmpty(JSONResponse.Error)) {
                    // Registered = 1 and the email are stored in Application.Current.Properties
                    // before the message is shown and Login is pushed.
                    Application.Current.Properties["Registered"] = 1;
                    Application.Current.Properties["MainUserEmail"] = txtEmail.Text;
                    await DisplayAlert("Información", ParsedResponse[0].Mensaje, "Aceptar");
                    await Navigation.PushAsync(new Login());
                }
                else {
                    await DisplayAlert("Error", JSONResponse.Error + " intentelo nuevamente", "Aceptar");
                }
            }
        }

        /// <summary>
        /// Acts only when both fields are non-null and the first is non-empty. A match enables the
        /// button and submits at once; RegistrarUsuario ignores the sender and null args passed to
        /// it.
        /// </summary>
        void ConfirmPassValidate(object sender, EventArgs e) {
            if (FieldPassword.Text != null &&
                FieldPassword2.Text != null  &&
                FieldPassword.Text != "") {

                if (FieldPassword.Text != FieldPassword2.Text) {
                    DisplayAlert("Error", "Las Contraseñas No Coinciden", "Aceptar");
                }
                else {
                    BtnRegistrarse.IsEnabled = true;
                    RegistrarUsuario(btnRegistro, null);
                }
            }
        }

        /// <summary>
        /// Checks the fields in a fixed order: state, municipality, name, password, confirmation,
        /// then equality. It stops at the first failure with a single alert. Apellidos and Email
        /// are not checked. DisplayAlert is not awaited, so false is returned while the alert is
        /// still open.
        /// </summary>
        bool ValidateFields() {
            if (String.IsNullOrEmpty(ComboEstado.SelectedItem?.ToString())) {
                DisplayAlert("Error", "Seleccione Un Estado", "Aceptar");
                return false;
            }
            if (String.IsNullOrEmpty(ComboMunicipio.SelectedItem?.ToString())) {
                DisplayAlert("Error", "Seleccione Un Municipio", "Aceptar");
                return false;
            }
            if (String.IsNullOrEmpty(FieldNombre.Text)) {
                DisplayAlert("Error", "El Campo Nombre Es Requerido", "Aceptar");
                FieldNombre.Focus();
                return false;
            }

            if (String.IsNullOrEmpty(FieldPassword.Text)) {
                DisplayAlert("Error", "Ingrese Una Contraseña", "Aceptar");
                FieldPassword.Focus();
                return false;
            }
            if (String.IsNullOrEmpty(FieldPassword2.Text)) {
                DisplayAlert("Error", "Confirme Su Contraseña", "Aceptar");
                FieldPassword2.Focus();
                return false;
            }
            if (FieldPassword.Text != FieldPassword2.Text) {
                DisplayAlert("Error", "Las Contraseñas No Coinciden", "Aceptar");
                FieldPassword2.Focus();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Runs once from the constructor and appends each parsed state name to EstadosList.
        /// </summary>
        async void GetEstados() {
            try {
                Processing.IsVisible = true;
                var data = new {
                    Header = "12345"
                };
                APIConnection Connection =
                    new APIConnection(App.URL + EndPointGetEstados);
                await Connection.GetData(new StringContent(JsonConvert.SerializeObject(data)));
                ResponseHandler ResponseProcessor;
                if (!Connection.Error) {
                    ResponseProcessor = 
                        JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                }
                else {
                    ResponseProcessor = new ResponseHandler();
                }
                List<Estados> EstadosListObj = ResponseProcessor.ParseJSONToEstados(ResponseProcessor.ResponseBody, this);
                for (int i = 0; i < EstadosListObj.Count; i++) {
                    EstadosList.Add(EstadosListObj[i].Estado);
                }
            } catch (Exception e) {
                await DisplayAlert("Error", "No se puede procesar la operación, intentelo mas tarde", "Aceptar");
                // Even on failure, the picker gets whatever names were collected before the
                // exception. SetLastEstadoSelected is skipped on this path.
                ComboEstado.ItemsSource = EstadosList;
                Processing.IsVisible = false;
                return;
            }
            ComboEstado.ItemsSource = EstadosList;
            Processing.IsVisible = false;
            // Reselects LastEstadoSelected; on the first load that value is an empty string.
            SetLastEstadoSelected();
        }

        /// <summary>
        /// Handler that loads municipalities for the state currently selected in ComboEstado; an
        /// empty selection skips the request.
        /// </summary>
        async void GetMunicipios(object sender, EventArgs args) {
            Processing.IsVisible = true;
            String Valor = ComboEstado.SelectedItem.ToString();
            if (!(Valor.Equals(""))) {
                try {
                    // Stores the selected state before the request so GetEstados can restore it
                    // later.
                    GetLastEstadoSelected();
                    var data = new {
                        Header = "12345",
                        Body = new { 
                            estado = Valor
                        }
                    };
                    APIConnection Connection =
                        new APIConnection(App.URL + EndPointGetMunicipios);
                    await Connection.GetData(new StringContent(JsonConvert.SerializeObject(data)));
                    ResponseHandler ResponseProcessor;
                    if (!Connection.Error) {
                        ResponseProcessor =
                            JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                    }
                    else {
                        ResponseProcessor = new ResponseHandler();
                    }
                    List<Municipos> MunicipiosListObj =
                        ResponseProcessor.ParseJSONToMunicipios(ResponseProcessor.ResponseBody, this);
                    // Built as a new list each time so the previous state's municipalities are not
                    // mixed in. If an exception happens before this line, the catch reassigns the
                    // previous list.
                    MunicipiosList = new List<string>();
                    for (int i = 0; i < MunicipiosListObj.Count; i++) {
                        MunicipiosList.Add(MunicipiosListObj[i].Municipio);
                    }
                } catch {
                    await DisplayAlert("Error", "No se puede procesar la operación, intentelo mas tarde", "Aceptar");
                    ComboMunicipio.ItemsSource = MunicipiosList;
                    Processing.IsVisible = false;
                    return;
                }
                ComboMunicipio.ItemsSource = MunicipiosList;
                Processing.IsVisible = false;
            }
        }

        /// <summary>
        /// Copies the current state selection into LastEstadoSelected.
        /// </summary>
        void GetLastEstadoSelected() {
            LastEstadoSelected = ComboEstado.SelectedItem.ToString();
        }

        /// <summary>
        /// Selects LastEstadoSelected in ComboEstado.
        /// </summary>
        void SetLastEstadoSelected() {
            ComboEstado.SelectedItem = LastEstadoSelected;
        }

        /// <summary>
        /// Pushes a new Login page onto the navigation stack.
        /// </summary>
        async void GoToLogin(object sender, EventArgs args) {
            await Navigation.PushAsync(new Login());
        }

        /// <summary>
        /// Casts the sender to Entry and replaces its text with the upper-case form.
        /// </summary>
        void TextToUpper(Object Sender, EventArgs Args) {
            Entry EntryObj = (Entry)Sender;
            EntryObj.Text = EntryObj.Text.ToUpper();
        }

        /// <summary>
        /// The Completed handlers move focus along the form: Nombre, then Apellidos, Email,
        /// Password and Password2.
        /// </summary>
        void txtNombre_Completed(object sender, EventArgs e) {
            txtApellidos.Focus();
        }

        void txtApellidos_Completed(object sender, EventArgs e) {
            txtEmail.Focus();
        }

        void txtEmail_Completed(object sender, EventArgs e) {
            txtPassword.Focus();
        }

        void txtPassword_Completed(object sender, EventArgs e) {
            txtPassword2.Focus();
        }

        /// <summary>
        /// Same check as ConfirmPassValidate, but it only enables the button and does not submit. A
        /// mismatch shows an alert and leaves the button's state as it was.
        /// </summary>
        void txtPassword2_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e) {
            if (FieldPassword.Text != null &&
                FieldPassword2.Text != null &&
                FieldPassword.Text != "") {

                if (FieldPassword.Text != FieldPassword2.Text) {
                    DisplayAlert("Error", "Las Contraseñas No Coinciden", "Aceptar");
                }
                else {
                    BtnRegistrarse.IsEnabled = true;
                }
            }
        }
    }
}
