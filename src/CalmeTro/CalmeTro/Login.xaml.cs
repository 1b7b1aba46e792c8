/*
 * Sign-in page. It pre-fills the stored email, posts email and password to the login endpoint and,
 * when neither the connection nor the server reports an error, fills App's static session fields
 * from the reply and replaces the main page with the menu. Its registration link swaps the main
 * page for the registration page.
 */
using System;
using System.Net.Http;
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using CalmeTro.TypesClasses;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        private string EndPointLogin = "UsuarioFinal/api/Users/login";

        public Login()
        {
            InitializeComponent();
            BindingContext = new AppColors();
            // Safe to index because the App constructor seeds "MainUserEmail" with an empty string
            // when it is missing.
            txtEmail.Text = Convert.ToString(Application.Current.Properties["MainUserEmail"]);
        }

        async void IniciarSesion(object sender, EventArgs args)
        {
            // Both fields must be non-empty; no request is sent otherwise.
            if (string.IsNullOrEmpty(txtEmail.Text) || string.IsNullOrEmpty(txtPassword.Text))
            {
                await DisplayAlert("Error", "Ingrese Su Correo Y Su Contraseña", "Aceptar");
                return;
            }
            ProcessingIndicator.IsVisible = true;
            btnLogin.IsEnabled = false;
            var data = new {
                Header = "12345",
                Body = new {
                    Email = txtEmail.Text,
                    Password = txtPassword.Text
                }
            };
            APIConnection Connection = new APIConnection(App.URL + EndPointLogin);
            await Connection.GetData(new StringContent(JsonConvert.SerializeObject(data)));
            // The indicator and the button are restored before the result is checked, so every
            // return below leaves the page usable.
            ProcessingIndicator.IsVisible = false;
            btnLogin.IsEnabled = true;
            if (Connection.Error)
            {
                await DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
                return;
            }
            // The reply envelope carries a ResponseBody array and an Error text; a null or empty
            // Error means success.
            ResponseHandler JSONResponse = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
            if (!string.IsNullOrEmpty(JSONResponse.Error))
            {
                await DisplayAlert("Error", JSONResponse.Error, "Aceptar");
                return;
            }
            // The first element of ResponseBody becomes the user, so a successful reply must
            // contain at least one element.
            App.Usuario = JsonConvert.DeserializeObject<Usuario>(JSONResponse.ResponseBody[0].ToString());
            // The password comes from the entry, not from the reply.
            App.Usuario.Password = txtPassword.Text;
            App.UserLoged = true;
            // Only the static field is set; Properties["MainUserEmail"], which pre-fills the
            // entry, is not written here.
            App.MainUserEmail = App.Usuario.Correo;
            // Replacing MainPage discards this page, so there is no back navigation to the login.
            Application.Current.MainPage = new MasterDetailMenu();
        }

        void GoToRegistro(object sender, EventArgs args)
        {
            // Wrapped in a NavigationPage in the same way as the App constructor does.
            Application.Current.MainPage = new NavigationPage(new Registro());
        }
    }
}
