/*
 * Shows the details of one traffic infraction from values passed in already fetched, and starts a
 * card payment for it. The constructor fills the labels and shows or hides the pay button based on
 * the paid flag. It also starts a background request for the infraction's image and sends the
 * result, or an alert, back to the UI thread. The pay handler reads only the stored Id, builds a
 * gateway URL from it, and opens PagoTarjetaPopUp with this page as the invoker.
 */
using CalmeTro.Services;
using CalmeTro.TypesClasses;
using System;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfraccionesDetail : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and read by InfPago_Clicked to fill the Id parameter of the
        /// payment URL.
        /// </summary>
        private int IdInfraccion;

        /// <summary>
        /// Muestra el detalle de la infracción que se selecciona
        /// </summary>
        /// <param name="Matricula">Matrícula del infractor</param>
        /// <param name="Descripcion">Descripción de la infracción</param>
        /// <param name="Folio">Folio de la infracción</param>
        /// <param name="Municipio">Cd, Municipio donde se genera infracción</param>
        /// <param name="Pagada">Estado de pago de la infracción</param>
        /// <param name="Marca">Marca del Automóvil</param>
        public InfraccionesDetail(string Fecha, string Folio, string Marca, string Matricula,
                                       string Modelo, string Color, string Descripcion, string Monto,
                                       string Municipio,string MunicipioId, int Tipo, decimal MontoMunicipal, bool Pagada, int Id)
        {
            InitializeComponent();
            BindingContext = new AppColors();
            IdInfraccion = Id;

             if (!string.IsNullOrEmpty(Id.ToString()))
             {
                gridImagen.IsVisible = true;

                // The image request runs on a thread-pool thread, so the constructor returns
                // without waiting and the labels below are filled while the request is still in
                // flight.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        // For example, Id 57 requests Infraccion/ImagenInfraccion?Id=57, and the
                        // returned string is used directly as the image source.
                        string UriComplete = await NavigationService.Instance.Get("Infraccion/ImagenInfraccion?Id=" + Id);

                        // Controls may only be touched on the main thread, so every result or
                        // alert from the background task is sent back through
                        // Device.BeginInvokeOnMainThread.
                        Device.BeginInvokeOnMainThread(() => imgInfraccion.Source = UriComplete);
                    }
                    catch (HttpRequestException exc)
                    {
                        // A WebException with ProtocolError status, meaning the server answered
                        // with an error, gets a try-again-later warning; any other
                        // HttpRequestException gets the generic internal-error message.
                        if (exc.InnerException is WebException inner &&
                            inner.Status == WebExceptionStatus.ProtocolError)
                        {
                            Device.BeginInvokeOnMainThread(() => DisplayAlert("Advertencia", "No se puede obtener la imagen, por favor intente de nuevo mas tarde.", "Aceptar"));
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", "Ocurrió un error interno en su aplicación, comunicarse con el área técnica para su solución.", "Aceptar"));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures that are not HTTP request errors show the raw exception message
                        // to the user.
                        Device.BeginInvokeOnMainThread(() => DisplayAlert("Error", ex.Message, "Aceptar"));
                    }
                });
             }
             else
             {
               gridImagen.IsVisible = false;
             }

            lblMatricula.Text = Matricula;
            lblMarca.Text = Marca;
            lblModelo.Text = Modelo;
            lblColor.Text = Color;
            lblFolio.Text = Folio;
            lblMunicipio.Text = Municipio;
            lblFechaInfraccion.Text = Fecha.ToString();
            lblDescripcionInfraccion.Text = Descripcion;

            // The paid flag only switches the pay button and the status text; the labels above are
            // filled the same way in both cases.
            if (Pagada)
            {
                btnPagarInfraccion.IsVisible = false;
                lblPagadaInfraccion.Text = "Pagada";
            }
            else
            {
                btnPagarInfraccion.IsVisible = true;
                lblPagadaInfraccion.Text = "No Pagada";
            }
        }

        private async void InfPago_Clicked(object sender, EventArgs e)
        {
            // The indicator and the disabled children are restored only in the catch block below,
            // because a successful push leaves the popup covering this page.
            ProcessingIndicator.IsVisible = true;
            //It doesn't seems to be necessary, but disabling layout while in course
            foreach (View item in PanelInfracion.Children)
            {
                item.IsEnabled = false;
            }

            try
            {
                // Tipo is fixed at 2 and Origen at 0, so IdInfraccion 57 and user 8 append
                // Pasarela/Pagar?Id=57&Tipo=2&Origen=0&UsuarioId=8 to App.URL. Passing this page
                // as the invoker lets the popup call back when it closes.
                var popup = new PagoTarjetaPopUp(String.Format(App.URL + "Pasarela/Pagar?Id={0}&Tipo={1}&Origen={2}&UsuarioId={3}", IdInfraccion, 2, 0, App.Usuario.Id_usuariof), this);

                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            }
            catch (Exception ex){
                // The page is re-enabled before the alert is awaited, so the user can retry once
                // it is dismissed.
                ProcessingIndicator.IsVisible = false;
                foreach (View item in PanelInfracion.Children)
                {
                    item.IsEnabled = true;
                }

                if (ex.InnerException is System.Net.WebException inner &&
                    inner.Status == WebExceptionStatus.ProtocolError)
                {
                await  DisplayAlert("Advertencia", "Hubo un problema al recargar su monedero, por favor intente de nuevo mas tarde.", "Aceptar");
                }
                else
                {
                    await DisplayAlert("Error", "Ocurrió un error interno en su aplicación, comunicarse con el área técnica para su solución.", "Aceptar");
                }
            }

        }
    }
}
