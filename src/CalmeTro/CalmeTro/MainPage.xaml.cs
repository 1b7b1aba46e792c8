/*
 * Home screen after login: it shows the signed-in user's name in the title and their email on the
 * logout label, and each tap handler pushes a detail page onto the navigation stack. Logging out
 * clears the session flags and swaps the root page for Login.
 */
using System;
using CalmeTro.TypesClasses;
using Xamarin.Forms;

namespace CalmeTro
{
	public partial class MainPage : ContentPage
	{
		private Label lblSalir;

		public MainPage()
		{
			InitializeComponent();
			BindingContext = new AppColors();
			// App.Usuario must be set before this page is built. The name is appended to whatever
			// title the markup already set.
			Title = Title + " - " + App.Usuario.Nombre + " " + App.Usuario.Apellido;
			// The cast throws if the element named lblLogout is not a Label.
			lblSalir = (Label)FindByName("lblLogout");
			lblSalir.Text += App.MainUserEmail;
		}

		private async void AbrirEstacionarse(object Sender, EventArgs args)
		{
			await Navigation.PushAsync(new BackPages.Estacionarse());
		}

		private async void AbrirPerfil(object Sender, EventArgs args)
		{
			await Navigation.PushAsync(new BackPages.Perfil());
		}

		private async void AbrirEliminarCuenta(object Sender, EventArgs args)
		{
			await Navigation.PushAsync(new BackPages.EliminarCuenta());
		}

		private void CerrarSesion(object Sender, EventArgs args)
		{
			App.UserLoged = false;
			// Both the stored property and the in-memory flag are reset, so the session is off now
			// and stays off after restart.
			Application.Current.Properties["KeepSessionActive"] = 0;
			App.KeepSessionActive = false;
			// Replacing MainPage instead of pushing discards the navigation stack, so Back cannot
			// return here.
			Application.Current.MainPage = new Login();
		}

		private async void AbrirVehiculos(object Sender, EventArgs Args)
		{
			await Navigation.PushAsync(new BackPages.Vehiculos());
		}

		private async void AbrirFormasPago(object Sender, EventArgs Args)
		{
			await Navigation.PushAsync(new BackPages.TarjetaConfig());
		}

		private async void AbrirInfracciones(object Sender, EventArgs Args)
		{
			await Navigation.PushAsync(new BackPages.Infracciones());
		}
	}
}
