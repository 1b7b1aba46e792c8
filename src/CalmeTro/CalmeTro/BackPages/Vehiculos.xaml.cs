/*
 * Shows the signed-in user's vehicles and lets them add one. Each time the page appears,
 * GetVehiculos posts the user's id and email, deserializes the reply into a ResponseHandler and
 * copies the parsed vehicles into ListaVehiculos, which backs the list view. The add button
 * toggles an entry panel through the Adding flag. Saving checks the plate, posts the form fields
 * and rebuilds the list from the reply. Tapping a vehicle opens its detail page.
 */
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using CalmeTro.TypesClasses;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro.BackPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Vehiculos : ContentPage
	{
		/// <summary>
		/// These are relative paths, each appended to App.URL when a request is built.
		/// </summary>
		private string SetVehiculoEndPoint = "UsuarioFinal/api/Vehiculo/setVehiculo";
		private string GetVehiculosEndPoint = "UsuarioFinal/api/Vehiculo/getVehiculos";
		private string UpdateVehiculoEndPoint = "UsuarioFinal/api/Vehiculo/updateVehiculo";
		/// <summary>
		/// The list view's ItemsSource holds this same instance, so later loads replace its
		/// contents with Clear and Add rather than assigning a new collection.
		/// </summary>
		public ObservableCollection<Vehiculo> ListaVehiculos;
		/// <summary>
		/// True while the data panel is open; DespliegaPanelData flips it and GuardarDatosVehiculo
		/// resets it.
		/// </summary>
		public bool Adding;
		public bool Updating;
		private ResponseHandler HandlerResponse;
		public Vehiculos()
		{
			InitializeComponent();
			this.BindingContext = new AppColors();
			ListaVehiculos = new ObservableCollection<Vehiculo>();
			HandlerResponse = new ResponseHandler();
			// Binding here, after the collection is created, lets later changes to ListaVehiculos
			// show in the view.
			this.VehiculosList.ItemsSource = this.ListaVehiculos;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The list reloads on every appearance, including a return from the detail page.
			GetVehiculos();
		}
		private async void GetVehiculos()
		{
			this.ProcessingIndicator.IsVisible = true;
			var Param = new { SecurityToken = "12345", DatosUsuario = new { id_usuariof = App.Usuario.Id_usuariof, Correo = App.Usuario.Correo} };
			var DataToSend = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(Param));
			APIConnection Connection = new APIConnection(App.URL + GetVehiculosEndPoint);
			await Connection.GetData(DataToSend);
			if (!Connection.Error)
			{
				try
				{
					HandlerResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
					// An empty Error field in the reply means success; any text there is shown to
					// the user.
					if (string.IsNullOrEmpty(HandlerResponse.Error))
					{
						ObservableCollection<Vehiculo> New = HandlerResponse.ParseJSONToVehiculos(HandlerResponse.ResponseBody, this);
						ListaVehiculos.Clear();
						for (int i = 0; i < New.Count; i++)
						{
							ListaVehiculos.Add(New[i]);
						}
						// The height grows by 90 per vehicle, so 3 vehicles give 3*60 + 3*30 =
						// 270.
						VehiculosList.HeightRequest = (ListaVehiculos.Count * 60) + (ListaVehiculos.Count * 30);
						this.ProcessingIndicator.IsVisible = false;
					}
					else
					{
						this.ProcessingIndicator.IsVisible = false;
						await DisplayAlert("Error", HandlerResponse.Error, "Aceptar");
					}
				}
				catch (Exception Ex)
				{
					this.ProcessingIndicator.IsVisible = false;
					await DisplayAlert("Error", "Ha ocurrido un error al obtener los datos, intentelo de nuevo " + Ex.Message, "Aceptar");
				}
			}
			else
			{
				this.ProcessingIndicator.IsVisible = false;
				await DisplayAlert("Error", "Hubo errores " + Connection.ErrorMessage, "Aceptar");
			}
		}
		/// <summary>
		/// Uppercases the plate field when its event fires.
		/// </summary>
		private void MatriculaToUpperCase(object Sender, EventArgs Args)
		{
			this.txtMatricula.Text = this.txtMatricula.Text.ToUpper();
		}
		private void DespliegaPanelData(object Sender, EventArgs Args)
		{
			// While the panel is open the same button acts as Cancel: it hides the panel, clears
			// the plate, model and color fields and restores the label.
			if (Adding)
			{
				this.PanelData.IsVisible = false;
				Adding = false;
				this.txtMatricula.Text = string.Empty;
				this.txtModelo.Text = string.Empty;
				this.txtColor.Text = string.Empty;
				this.btnAgregarVehiculo.Text = "Agregar Vehículo";
			}
			else
			{
				this.PanelData.IsVisible = true;
				Adding = true;
				this.btnAgregarVehiculo.Text = "Cancelar";
			}
		}
		private async void GuardarDatosVehiculo(object Sender, EventArgs Args)
		{
			if (ValidateFields())
			{
				this.ProcessingIndicator.IsVisible = true;
				this.btnGuardarVehiculo.IsEnabled = false;
				// Marca is sent with the other fields even though the check only covers the plate.
				var Param = new { SecurityToken = "12345", DatosVehiculo = new { id_usuariof = App.Usuario.Id_usuariof, Correo = App.Usuario.Correo, Matricula = txtMatricula.Text, Marca = txtMarca.Text, Modelo = txtModelo.Text, Color = txtColor.Text } };
				var DataToSend = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(Param));
				APIConnection Connection = new APIConnection(App.URL + SetVehiculoEndPoint);
				await Connection.GetData(DataToSend);
				if (!Connection.Error)
				{
					try
					{
						HandlerResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
						if (string.IsNullOrEmpty(HandlerResponse.Error))
						{
							// The save reply carries the user's whole vehicle list, which replaces
							// the current one. The height here uses 50 per vehicle, so 3 vehicles
							// give 150.
							ObservableCollection<Vehiculo> New = HandlerResponse.ParseJSONToVehiculos(HandlerResponse.ResponseBody, this);
							ListaVehiculos.Clear();
							for (int i = 0; i < New.Count; i++)
							{
								ListaVehiculos.Add(New[i]);
							}
							VehiculosList.HeightRequest = (ListaVehiculos.Count * 40) + (ListaVehiculos.Count * 10);
							this.ProcessingIndicator.IsVisible = false;
							this.btnGuardarVehiculo.IsEnabled = true;
							this.btnAgregarVehiculo.Text = "Agregar Vehículo";
							await DisplayAlert("Información", "Vehículo Guardado", "Aceptar");
						}
						else
						{
							this.ProcessingIndicator.IsVisible = false;
							this.btnGuardarVehiculo.IsEnabled = true;
							await DisplayAlert("Error", HandlerResponse.Error, "Aceptar");
						}
					}
					catch (Exception Ex)
					{
						this.ProcessingIndicator.IsVisible = false;
						this.btnGuardarVehiculo.IsEnabled = true;
						await DisplayAlert("Error", "Error procesando los datos " + Ex.Message, "Aceptar");
					}
				}
				else
				{
					this.ProcessingIndicator.IsVisible = false;
					this.btnGuardarVehiculo.IsEnabled = true;
					await DisplayAlert("Error", "Han ocurrido errores al guardar los datos, itente nuevamente " + Connection.ErrorMessage, "Aceptar");
				}
				// This runs after success and after every failure, so the panel always closes once
				// a save is tried.
				Adding = false;
				this.PanelData.IsVisible = false;
			}
		}
		private bool ValidateFields()
		{
			// A plate that is empty or only whitespace is rejected. The alert is not awaited, so
			// false returns at once and the save is skipped.
			if (string.IsNullOrEmpty(txtMatricula.Text) || string.IsNullOrWhiteSpace(txtMatricula.Text))
			{
				DisplayAlert("Error", "La Matrícula o Placa del Vehículo es requerida", "Aceptar");
				txtMatricula.Focus();
				return false;
			}
			return true;
		}
		private async void VehiculosList_Tapped(object Sender, ItemTappedEventArgs Args)
		{
			try
			{
				Vehiculo Selected = Args.Item as Vehiculo;
				await Navigation.PushAsync(new BackPages.VehiculoDetail(Selected));
				// Clearing the selection lets the same row be tapped again.
				this.VehiculosList.SelectedItem = null;
			}
			catch (Exception EX)
			{
				await DisplayAlert("Error", "Error: " + EX.Message + EX.StackTrace, "Aceptar");
			}
		}
		private void TextToUpper(object sender, TextChangedEventArgs e)
		{
			// The cast expects the sender to be an Entry.
			var EntryBox = (Entry)sender;
			EntryBox.Text = EntryBox.Text.ToUpper();
		}
	}
}
