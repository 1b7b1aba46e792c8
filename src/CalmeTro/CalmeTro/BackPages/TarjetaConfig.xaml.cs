/*
 * Shows the signed-in user's virtual wallet balance and bono details for their municipality, and
 * lets them assign a matrícula to that bono once. The constructor loads the wallet balance, and
 * OnAppearing reloads both the balance and the bono whenever the page is shown again. Every
 * request follows the same path: serialize an anonymous object with AppKey and a Data payload,
 * post it through APIConnection to App.Config.GetEndPoint plus a relative path, then read Error
 * from the JSON reply before touching any label. GetInfoBonoUsuario stores the loaded bono in the
 * Bono field, and the matrícula button handler reads its IdBono from there.
 */
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using CalmeTro.TypesClasses;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Globalization;

namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TarjetaConfig : ContentPage
	{
        /// <summary>
        /// Reused by GetSaldo and GetConfigMunicipio; each call overwrites it with the latest
        /// parsed reply.
        /// </summary>
        ResponseHandler JSONResponse;
        /// <summary>
        /// Set only by GetInfoBonoUsuario. BtnAsignarMatricula_Clicked reads IdBono from it, so a
        /// bono must have been loaded before a matrícula can be sent.
        /// </summary>
        BonoUsuario Bono;
        
        /// <summary>
        /// Relative paths; each is appended to App.Config.GetEndPoint when an APIConnection is
        /// built.
        /// </summary>
        string getSaldoEndPoint = "UsuarioFinal/api/Users/getSaldoPerMunicipio";
        string getConfigMunicipios = "UsuarioFinal/api/Municipios/getMunicipioConfig";
        string GetSaldoMonederoEndPoint = "UsuarioFinal/api/Monederos/getSaldoMonedero";
        string GetInfoBonoEndPoint = "UsuarioFinal/api/BonosUsuarios/GetInfo";
        string SetMatriculaEndPoint = "UsuarioFinal/api/BonosUsuarios/SetMatricula";

        public TarjetaConfig()
        {           
            InitializeComponent();
            // XAML color bindings on this page resolve against this AppColors instance.
            this.BindingContext = new AppColors();

            // Lowercasing before ToTitleCase also normalizes all-caps names, e.g. "SAN PEDRO"
            // becomes "San Pedro", giving "Monedero Virtual En San Pedro".
            lblTituloMonedero.Text = "Monedero Virtual En " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(App.Usuario.Municipio.ToLower());

            GetSaldoMonedero(App.Usuario.Municipio);
        }


        /// <summary>
        /// Runs each time the page becomes visible, including on return from ComprarMonedero, so
        /// balance and bono data refresh after a purchase.
        /// </summary>
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                GetSaldoMonedero(App.Usuario.Municipio);
                GetInfoBonoUsuario(App.Usuario.Municipio);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Reads the balance for the user's Id_municipio and formats it with the unit names held in
        /// App.MunicipioConf.
        /// </summary>
        private async void GetSaldo()
        {
            StringContent DataToAPI = new StringContent(JsonConvert.SerializeObject(
                new { AppKey = "12345", 
                      Data = new 
                      { 
                            Id_usuariof = App.Usuario.Id_usuariof,
                            Id_municipio = App.Usuario.Id_municipio
                      } 
                }
            ));

            APIConnection Connection = new APIConnection(CalmeTro.App.Config.GetEndPoint + getSaldoEndPoint);

            await Connection.GetData(DataToAPI);
            if (!Connection.Error)
            {
                try
                {
                    JSONResponse = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);

                    if (string.IsNullOrEmpty(JSONResponse.Error))
                    {
                        // ParseJSONToCommonResponse receives this page as an argument; only the
                        // first item's Mensaje is used as the balance text.
                        List<CommonResponse> commonResponses = JSONResponse.ParseJSONToCommonResponse(JSONResponse.ResponseBody, this);
                        if (commonResponses.Count > 0)
                        {
                            // App.MunicipioConf is filled by GetConfigMunicipio; while it is null
                            // the labels are left untouched and no alert is shown.
                            if(App.MunicipioConf != null)
                            {
                                lblSaldo.Text = commonResponses[0].Mensaje;
                                lblLeyendaSaldo.Text = "Saldo en " + App.MunicipioConf.TipoMedida + " : ";
                                lblUnidadesTiempo.Text = " " + App.MunicipioConf.Unidad ;

                                // The check compares the label's text, not a number, so only the
                                // exact string "0" turns red.
                                if (lblSaldo.Text == "0")
                                {
                                    lblSaldo.TextColor = Color.Red;
                                }

                                // Builds the plural by appending "s": with Unidad "minuto", a
                                // balance of "1" reads " minuto" and "3" (or "0") reads "
                                // minutos".
                                if(lblSaldo.Text == "1")
                                {
                                    lblUnidadesTiempo.Text += "";
                                }
                                else
                                {
                                    lblUnidadesTiempo.Text += "s";
                                }
                            }
                        }
                        else
                        {
                            await DisplayAlert("Error", "Ha ocurrido un error inesperado, intentelo de nuevo.", "Aceptar");
                        }

                    }
                }
                catch (Exception error)
                {
                    await DisplayAlert("Error", "Ocurrió un problema al actualizar los datos, intentelo nuevamente... " + error.Message, "Aceptar");
                }
            }
            else
            {
                await DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
            }


          
        }

        /// <summary>
        /// Fetches the wallet balance by municipality name and colors it by value; unlike GetSaldo,
        /// its unit text does not depend on App.MunicipioConf.
        /// </summary>
        private async void GetSaldoMonedero(string Municipio)
        {
            StringContent DataToAPI = new StringContent(JsonConvert.SerializeObject(
                new
                {
                    AppKey = "12345",
                    Data = new
                    {
                        Id_usuariof = App.Usuario.Id_usuariof,
                        Municipio = Municipio
                    }
                }
            ));

            APIConnection Connection = new APIConnection(CalmeTro.App.Config.GetEndPoint + GetSaldoMonederoEndPoint);

            await Connection.GetData(DataToAPI);
            if (!Connection.Error)
            {
                try
                {
                    // Template for DeserializeAnonymousType: only its shape decides how the reply
                    // is read, and the values placed in it are not carried over.
                    var ResponseDef = new
                    {
                        ResponseBody = new {
                            SaldoMonedero = new SaldoMonedero()
                        },
                        Error = "",
                    };

                    var ResponseD = JsonConvert.DeserializeAnonymousType(Connection.Response, ResponseDef);

                    // If the reply has no Error field, the property comes back null and ToString
                    // throws, which lands in the catch below.
                    if (string.IsNullOrEmpty(ResponseD.Error.ToString()))
                    {
                        SaldoMonedero saldoMonedero = ResponseD.ResponseBody.SaldoMonedero;
                            lblSaldo.Text = saldoMonedero.Saldo.ToString();
                            // A balance of exactly zero is shown in red; any other value is shown
                            // in green.
                            if(saldoMonedero.Saldo == 0)
                            {
                            lblSaldo.TextColor = Color.Red;
                            } else
                            {
                            lblSaldo.TextColor = Color.Green;
                            }
                            lblUnidadesTiempo.Text = saldoMonedero.FullPrintableUnidad();
                    }
                }
                catch (Exception error)
                {
                    await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo " + error.Message, "Aceptar");
                }
            }
            else
            {
                await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
            }
        }


        /// <summary>
        /// Loads the municipality's configuration and stores the first entry in App.MunicipioConf,
        /// where GetSaldo reads TipoMedida and Unidad.
        /// </summary>
        private async void GetConfigMunicipio()
        {
            StringContent DataToAPI = new StringContent(JsonConvert.SerializeObject(
                new
                {
                    AppKey = "12345",
                    Data = new
                    {
                        Id_municipio = App.Usuario.Id_municipio
                    }
                }
            ));

            APIConnection Connection = new APIConnection(CalmeTro.App.Config.GetEndPoint + getConfigMunicipios);

            await Connection.GetData(DataToAPI);
            if (!Connection.Error)
            {
                try
                {
                    JSONResponse = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);

                    if (string.IsNullOrEmpty(JSONResponse.Error))
                    {
                        List<ConfigMunicipio> lstConFig = JSONResponse.ParseJSONToConfigMunicipio(JSONResponse.ResponseBody, this);

                        // An empty list leaves App.MunicipioConf unchanged and shows a generic
                        // alert.
                        if(lstConFig.Count > 0)
                        {
                            App.MunicipioConf = lstConFig[0];

                            
                        } else
                        {
                            await DisplayAlert("Error", "Ha ocurrido un error inesperado, intentelo de nuevo.", "Aceptar");
                        }
                    }
                }
                catch (Exception error)
                {
                    await DisplayAlert("Error", "Ocurrió un problema al obtener los datos, intentelo nuevamente... " + error.Message, "Aceptar");
                }
            }
            else
            {
                await DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
            }
        }
        private void btnComprarMonedero_Clicked(object sender, EventArgs e)
        {
            // Pushes the purchase page without awaiting; coming back to this page triggers
            // OnAppearing and a fresh balance.
            Navigation.PushAsync(new ComprarMonedero());
        }

        /// <summary>
        /// Loads the user's bono for the given municipality, fills its labels, and decides whether
        /// the matrícula form is shown.
        /// </summary>
        public async void GetInfoBonoUsuario(string Municipio)
        {
            StringContent DataToAPI = new StringContent(JsonConvert.SerializeObject(
                new
                {
                    AppKey = "12345",
                    Data = new
                    {
                        Id_usuariof = App.Usuario.Id_usuariof,
                        Municipio = Municipio
                    }
                }
            ));

            APIConnection Connection = new APIConnection(CalmeTro.App.Config.GetEndPoint + GetInfoBonoEndPoint);

     

            await Connection.GetData(DataToAPI);
            if (!Connection.Error)
            {
                try
                {
                    var ResponseDef = new
                    {
                        ResponseBody = new
                        {
                            Bono = new BonoUsuario()
                        },
                        Error = "",
                    };

                    var ResponseD = JsonConvert.DeserializeAnonymousType(Connection.Response, ResponseDef);

                    // A non-empty server Error hides the bono panel and is shown to the user
                    // as-is.
                    string Error = ResponseD.Error.ToString();

                    if (string.IsNullOrEmpty(Error))
                    {
                        Bono = ResponseD.ResponseBody.Bono;
                        lblTituloBono.Text = Bono.NombreBono;

                        // Only an exact empty string counts as unassigned and reveals the form; a
                        // null Matricula is not equal to "" and takes the else branch, hiding the
                        // form.
                        if(Bono.Matricula == "")
                        {
                            lblMatriculaBono.Text = "No asignada";
                            PanelAsignarMatricula.IsVisible = true;
                        } else
                        {
                            lblMatriculaBono.Text = Bono.Matricula;
                            PanelAsignarMatricula.IsVisible = false;
                        }

                        lblUsado.Text = Bono.Usado.ToString();
                        lblSaldoBono.Text = Bono.Saldo.ToString();

                        // Used and remaining amounts share one unit text, both taken from the same
                        // bono.
                        lblUnidadesTiempoUsado.Text = Bono.FullPrintableUnidad();
                        lblUnidadesTiempoSaldo.Text = Bono.FullPrintableUnidad();

                        // Unlike the wallet, a bono balance turns green only when above zero; zero
                        // or less is red.
                        if(Bono.Saldo > 0)
                        {
                            lblSaldoBono.TextColor = Color.Green;
                        } else
                        {
                            lblSaldoBono.TextColor = Color.Red;
                        }

                        // The panel is revealed only after every label has been filled from the
                        // reply.
                        PanelBono.IsVisible = true;
                    } else
                    {
                        PanelBono.IsVisible = false;
                        await DisplayAlert("Error", Error, "Aceptar");
                    }
                }
                catch (Exception error)
                {
                    await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo " + error.Message, "Aceptar");
                }
            }
            else
            {
                await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
            }
        }

        /// <summary>
        /// Validates the entered matrícula, asks for confirmation because it cannot be changed
        /// later, sends it with the loaded bono's id, and reloads the bono on success.
        /// </summary>
        private async void BtnAsignarMatricula_Clicked(object sender, EventArgs e)
        {
            string Matricula = txtMatriculaBono.Text;

            // Empty or null input stops before any confirmation or request and puts the cursor
            // back in the field.
            if (Matricula == "" || string.IsNullOrEmpty(Matricula))
            {
                await DisplayAlert("Validación", "Ingrese su Matrícula en el campo", "Ok");
                txtMatriculaBono.Focus();
                return;
            }

            // DisplayAlert with two buttons returns true only when "Si" is chosen; "No" ends the
            // handler with nothing sent.
            bool Continue = await DisplayAlert("Confirmación", "Una vez que se asigna una matrícula para su Bono NO SE PODRÁ CAMBIAR.\n\r¿Está seguro de agregar la Matrícula " + Matricula + " a su Bono?", "Si", "No");

            if (!Continue) return;

            // Disabled so a second tap cannot send the request twice while it is in flight; each
            // outcome branch below re-enables it.
            btnAsignarMatricula.IsEnabled = false;

            // The municipality name is sent as Municipio_usuario, unlike the other requests, which
            // send it as Municipio.
            string municipio = App.Usuario.Municipio;
            StringContent DataToAPI = new StringContent(JsonConvert.SerializeObject(
                new
                {
                    AppKey = "12345",
                    Data = new
                    {
                        Id_usuariof = App.Usuario.Id_usuariof,
                        Municipio_usuario = municipio,
                        Id_bono = Bono.IdBono,
                        Matricula = Matricula
                    }
                }
            ));

            APIConnection Connection = new APIConnection(CalmeTro.App.Config.GetEndPoint + SetMatriculaEndPoint);



            await Connection.GetData(DataToAPI);
            if (!Connection.Error)
            {
                try
                {
                    var ResponseDef = new
                    {
                        ResponseBody = new
                        {
                            Mensaje = ""
                        },
                        Error = "",
                    };

                    var ResponseD = JsonConvert.DeserializeAnonymousType(Connection.Response, ResponseDef);

                    string Error = ResponseD.Error.ToString();

                    if (string.IsNullOrEmpty(Error))
                    {
                        // An empty Mensaje counts as failure even when Error is empty.
                        if (ResponseD.ResponseBody.Mensaje != "")
                        {
                            await DisplayAlert("Aviso", ResponseD.ResponseBody.Mensaje, "Aceptar");
                            // Reloading the bono picks up the new matrícula, which hides the form
                            // because Matricula is no longer empty; the call is not awaited.
                            GetInfoBonoUsuario(App.Usuario.Municipio);
                        }
                        else
                        {
                            await DisplayAlert("Error al asignar la Matrícula", "Ha ocurrido un error inesperado, intentelo de nuevo.", "Aceptar");
                        }
                        btnAsignarMatricula.IsEnabled = true;
                    }
                    else
                    {
                        btnAsignarMatricula.IsEnabled = true;
                        await DisplayAlert("Error", Error, "Aceptar");
                    }
                }
                catch (Exception error)
                {
                    btnAsignarMatricula.IsEnabled = true;
                    await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo " + error.Message, "Aceptar");
                }
            }
            else
            {
                btnAsignarMatricula.IsEnabled = true;
                await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
            }
        }

        /// <summary>
        /// Event handler for an Entry; the cast throws if the sender is any other control.
        /// </summary>
        private void TextToUpper(object Sender, EventArgs Args)
        {
            var Ref = (Entry)Sender;
            // Null or empty text is left alone; otherwise it is uppercased with the current
            // culture, e.g. "abc123" becomes "ABC123".
            if (!string.IsNullOrEmpty(Ref.Text))
            {
                Ref.Text = Ref.Text.ToUpper();
            }

        }
    }
}
