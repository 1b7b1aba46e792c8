/*
 * Code-behind for a page that asks the server to delete the signed-in user's account. It prefills
 * the user's email, and on button tap wraps that email with a fixed client tag as JSON and sends
 * it through APIConnection. On success it clears the login and keep-session state and replaces the
 * app's root page with Login; every other outcome shows an error alert and leaves the user on this
 * page.
 */
using Newtonsoft.Json;
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EliminarCuenta : ContentPage
    {
        string EndPointDeleteAccount = "UsuarioFinal/api/Users/DeleteUserAccountRequest";
        public EliminarCuenta()
        {
            InitializeComponent();

            // The request sends whatever this box holds when tapped, so the email starts as the
            // logged-in user's.
            txtEmail.Text = App.Usuario.Correo;
        }

        private async void EliminarCuenta_Click(object Sender, EventArgs Args)
        {
            // The button stays disabled while the request is awaited so repeated taps can't start
            // more requests; each branch below turns it back on.
            ProcessingIndicator.IsVisible = true;
            btnEliminarCuenta.IsEnabled = false;

            var DatosParaEliminar = new HttpContentParams<string, string>(txtEmail.Text,
                                                                          "ANDROID-APP");

            HttpContent DatosJSON = new StringContent(JsonConvert.SerializeObject(DatosParaEliminar));

            APIConnection Connection = new APIConnection(App.URL + EndPointDeleteAccount);
            await Connection.GetData(DatosJSON);

            if (!Connection.Error)
            {
                try
                {
                    // Malformed JSON makes Json.NET throw here, which lands in the catch below.
                    ResponseHandler Resp = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);

                    // Template for the typed read: a reply without a result field reads as false
                    // and takes the failure branch.
                    var Def = new { result = false, message = "" };
                    var Result = JsonConvert.DeserializeAnonymousType(Connection.Response, Def);

                    if (Result.result)
                    {
                        ProcessingIndicator.IsVisible = false;
                        btnEliminarCuenta.IsEnabled = true;

                        await DisplayAlert("Información", Result.message, "Aceptar");


                        // The static flags and the stored property are all cleared, so none of
                        // them still says to keep the session.
                        App.UserLoged = false;
                        Application.Current.Properties["KeepSessionActive"] = 0;
                        App.KeepSessionActive = false;

                        // Swapping the root page drops this page's navigation stack, so the user
                        // can't go back to it.
                        Application.Current.MainPage = new Login();//volvemos al inicio de sesión
                    }
                    else
                    {
                        ProcessingIndicator.IsVisible = false;
                        btnEliminarCuenta.IsEnabled = true;

                        await DisplayAlert("Error", $"Ocurrió un problema al solicitar la Eliminación de su cuenta {Result.message}", "Aceptar");
                    }
                }
                catch (Exception e)
                {
                    ProcessingIndicator.IsVisible = false;
                    btnEliminarCuenta.IsEnabled = true;

                    await DisplayAlert("Error", $"Ocurrió un problema al solicitar la Eliminación de su cuenta, intentelo nuevamente... {e.Message}", "Aceptar");
                }
            }
            else
            {
                ProcessingIndicator.IsVisible = false;
                btnEliminarCuenta.IsEnabled = true;
                await DisplayAlert("Error", $"Ha ocurrido un problema: { Connection.ErrorMessage }", "Aceptar");
            }

        }
    }
}
