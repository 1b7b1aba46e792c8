/*
 * Shows a payment page in a web view inside a popup and notifies the page that opened it once the
 * user confirms closing. The constructor stores the invoker and loads the URL when one is given.
 * The close handler pops the popup and, depending on the invoker's runtime type, calls
 * UpdateAfterCardPayment on it.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalmeTro.TypesClasses;


namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PagoTarjetaPopUp : PopupPage
    {
        private object Invoker;

        public PagoTarjetaPopUp(string URLPago,object invoker)
        {
            InitializeComponent();

            BindingContext = new AppColors();
            Invoker = invoker;

            try
            {
                if (!string.IsNullOrEmpty(URLPago)) { 
                    WebPago.Source = URLPago;
                }
            }catch(Exception ex)
            {
                DisplayAlert("", "No se puede cargar la página.", "Aceptar");
            }
            
        }


        private async void btnCerrar_Clicked(object sender, EventArgs e)
        {
            // Answering No leaves the popup open with the payment page as it is.
            var Continuar = await DisplayAlert("", "¿Está seguro que desea salir?", "Si", "No");

            if (Continuar)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

                // Estacionarse must match the type exactly, while the is test for ComprarMonedero
                // also accepts subclasses. Any other invoker, such as InfraccionesDetail, gets no
                // callback.
                if(Invoker.GetType().Equals(typeof(Estacionarse)))
                {
                    ((Estacionarse)Invoker).UpdateAfterCardPayment();
                }
                else if (Invoker is ComprarMonedero)
                {
                    ((ComprarMonedero)Invoker).UpdateAfterCardPayment();
                }
                
            }
        }
    }
}
