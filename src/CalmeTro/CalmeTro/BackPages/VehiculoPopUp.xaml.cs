/*
 * Popup that saves the plate typed on the calling page as a vehicle of the logged-in user. The
 * caller hands in its plate Entry and its save Switch. Saving posts the plate with brand, model
 * and colour to the vehicle endpoint and reports the result in an alert. Cancelling turns the
 * caller's switch back off. Both paths close the popup by popping the top of the popup stack.
 */
using System;
using System.Net.Http;
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using CalmeTro.TypesClasses;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VehiculoPopUp : PopupPage
    {
        private string SetVehiculoEndPoint = "UsuarioFinal/api/Vehiculo/setVehiculo";
        private Entry Matricula;
        private Switch Guardar;

        public VehiculoPopUp(Entry matricula, Switch guardar)
        {
            InitializeComponent();
            BindingContext = new AppColors();
            // The caller's controls are kept as references, not copied, so cancelling can reset
            // the caller's switch and saving reads the plate's text at click time.
            Matricula = matricula;
            Guardar = guardar;
            lblMatricula.Text = matricula.Text;
        }

        private async void btnGuardar_Clicked(object sender, EventArgs e)
        {
            // Disabled for the rest of the popup's life; nothing here enables it again, and the
            // popup closes at the end of this handler.
            btnGuardar.IsEnabled = false;
            // Requires App.Usuario to be set, which Login does after a successful sign-in; if it
            // is null, this line throws before any request is sent.
            var Data = new { token = "12345", data = new { Id_Usuario = App.Usuario.Id_usuariof, Correo = App.Usuario.Correo, Matricula = Matricula.Text, Marca = txtMarca.Text, Modelo = txtModelo.Text, Color = txtColor.Text } };
            APIConnection Connection = new APIConnection(App.URL + SetVehiculoEndPoint);
            await Connection.GetData(new StringContent(JsonConvert.SerializeObject(Data)));
            // There are two levels of failure: Connection.Error covers transport problems and
            // non-success HTTP statuses, while a successful reply can still carry a server error
            // text in Respuesta.Error.
            if (!Connection.Error)
            {
                ResponseHandler Respuesta = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
                if (string.IsNullOrEmpty(Respuesta.Error))
                {
                    await DisplayAlert("Información", "Vehículo Guardado", "Aceptar");
                }
                else
                {
                    await DisplayAlert("Error", Respuesta.Error, "Aceptar");
                }
            }
            else
            {
                await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
            }
            // Runs whatever the outcome, so the popup closes after the alert in every case; the
            // caller's switch is left as it is.
            await PopupNavigation.Instance.PopAsync();
        }

        private async void btnCancelar_Clicked(object sender, EventArgs e)
        {
            Guardar.IsToggled = false;
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
