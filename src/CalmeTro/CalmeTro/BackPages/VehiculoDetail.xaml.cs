/*
 * Shows one vehicle's plate, make, model and colour on a page and lets the user edit or delete it
 * through the remote API. The constructor keeps the passed vehicle, and the handlers read ids and
 * current values from it. DespliegaPanelData opens and closes an edit panel according to the
 * Updating flag. Saving and deleting each post JSON through APIConnection and parse the reply with
 * ResponseHandler. On success they show the reply's first message and pop the page; otherwise they
 * hide the indicator, re-enable the button and show the error.
 */
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using CalmeTro.TypesClasses;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTro.BackPages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class VehiculoDetail : ContentPage
{
	string UpdateVehiculoEndPoint = "UsuarioFinal/api/Vehiculo/updateVehiculo";
	string DeleteVehiculoEndPoint = "UsuarioFinal/api/Vehiculo/deleteVehiculo";
	/// <summary>
	/// True while the edit panel is open; DespliegaPanelData flips it and uses it to choose which
	/// branch to run.
	/// </summary>
	bool Updating;
	ResponseHandler HandlerResponse;
	Vehiculo vehiculo;
	public VehiculoDetail(Vehiculo vehiculo)
	{
		try
		{
			InitializeComponent();
			Title = "Vehículo " + vehiculo.Matricula;
			// Bindings on the page resolve against AppColors, not the vehicle, so the labels below
			// are filled by hand.
			BindingContext = new AppColors();
			if (vehiculo != null)
			{
				this.vehiculo = vehiculo;
				HandlerResponse = new ResponseHandler();
				
				lblMatricula.Text = vehiculo.Matricula;
				lblMarca.Text = vehiculo.Marca;
				lblModelo.Text = vehiculo.Modelo;
				lblColor.Text = vehiculo.Color;
			}
		}
		catch (Exception e)
		{
			// Any failure during setup is shown to the user with its message, source and stack
			// trace instead of escaping the constructor.
			DisplayAlert("Error", "Error: " + e.Message + ". Origen: " + e.Source + ". Pila trazada: " + e.StackTrace, "Aceptar");
		}
	}

	void DespliegaPanelData(object Sender, EventArgs Args)
	{
		// Closing clears the entries and brings back the delete button. Opening copies the stored
		// vehicle's values into the entries and hides delete, so the delete button is not on
		// screen while editing.
		if(Updating)
		{
			PanelData.IsVisible = false;
			Updating = false;
			txtMarca.Text = String.Empty;
			txtModelo.Text = String.Empty;
			txtColor.Text = String.Empty;
			btnModificarVehiculo.Text = "Modificar Vehículo";
			btnEliminarVehiculo.IsVisible = true;
		}
		else
		{
			txtMarca.Text = vehiculo.Marca;
			txtModelo.Text = vehiculo.Modelo;
			txtColor.Text = vehiculo.Color;
			PanelData.IsVisible = true;
			Updating = true;
			btnModificarVehiculo.Text = "Cancelar";
			btnEliminarVehiculo.IsVisible = false;
		}
	}

	async void GuardarDatosVehiculo (object Sender, EventArgs Args)
	{
		ProcessingIndicator.IsVisible = true;
		btnGuardarVehiculo.IsEnabled = false;
		
		// The plate comes from the stored vehicle, not from an entry, so only make, model and
		// colour can change; the user and vehicle ids tie the request to the record.
		var DatosUpdateVehiculo = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new
		{
			token = "12345",
			vehiculo = new
				{
					usuarioId = App.Usuario.Id_usuariof,
					vehiculoId = vehiculo.Id_vehiculo,
					matricula = vehiculo.Matricula,
					marca = txtMarca.Text,
					modelo = txtModelo.Text,
					color = txtColor.Text,
				}
		}));
		APIConnection Connection = new APIConnection(App.URL + UpdateVehiculoEndPoint);
		// Connection.Error and ErrorMessage report a transport failure; a reply with a non-empty
		// Error field is a server-side failure and is handled in the branch below.
		await Connection.GetData(DatosUpdateVehiculo);
		if (!Connection.Error)
		{
			try
			{
				HandlerResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
				if (String.IsNullOrEmpty(HandlerResponse.Error))
				{
					List<CommonResponse> CommonR = HandlerResponse.ParseJSONToCommonResponse(HandlerResponse.ResponseBody, this);
					// Only the first parsed response message is shown.
					await DisplayAlert("Información",CommonR[0].Mensaje, "Aceptar");
					await Navigation.PopAsync();
				}
				else 
				{
					ProcessingIndicator.IsVisible = false;
					btnGuardarVehiculo.IsEnabled = true;
					await DisplayAlert("Error", HandlerResponse.Error, "Aceptar");
				}
			}
			catch (Exception ex)
			{
				ProcessingIndicator.IsVisible = false;
				btnGuardarVehiculo.IsEnabled = true;
				await DisplayAlert("Error", "Error procesando los datos " + ex.Message, "Aceptar");
			}
		}
		else
		{
			ProcessingIndicator.IsVisible = false;
			btnGuardarVehiculo.IsEnabled = true;
			await DisplayAlert("Error", "Han ocurrido errores al guardar los datos, itente nuevamente " + Connection.ErrorMessage, "Aceptar");
		}
		// Runs on every path after the request. The panel is open while saving, so Updating is
		// true here and this call closes the panel, clears the entries and restores the buttons.
		DespliegaPanelData(Sender, Args);
	}

	async void EliminarVehiculo(object Sender, EventArgs Args)
	{
		// The two-button DisplayAlert returns true only when the user picks Eliminar; on cancel
		// nothing is sent.
		var cfm = await DisplayAlert("Advertencia", "¿Eliminar Vehículo con Matrícula " + vehiculo.Matricula + "?", "Eliminar", "Cancelar");
		if(cfm)
		{
			ProcessingIndicator.IsVisible = true;
			btnEliminarVehiculo.IsEnabled = false;
			// Deletion sends only the user and vehicle ids.
			var DatosDeleteVehiculo = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new
			{
				token = "12345",
				vehiculo = new
				{
					usuarioId = App.Usuario.Id_usuariof,
					vehiculoId = vehiculo.Id_vehiculo,
				}
			}));
			APIConnection Connection = new APIConnection(App.URL + DeleteVehiculoEndPoint);
			await Connection.GetData(DatosDeleteVehiculo);
			if (!Connection.Error)
			{
				try
				{
					HandlerResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);
					if (String.IsNullOrEmpty(HandlerResponse.Error))
					{
						List<CommonResponse> CommonR = HandlerResponse.ParseJSONToCommonResponse(HandlerResponse.ResponseBody, this);
						await DisplayAlert("Información", CommonR[0].Mensaje, "Aceptar");
						await Navigation.PopAsync();
					}
					else
					{
						ProcessingIndicator.IsVisible = false;
						btnEliminarVehiculo.IsEnabled = true;
						await DisplayAlert("Error", HandlerResponse.Error, "Aceptar");
					}
				}
				catch (Exception ex)
				{
					ProcessingIndicator.IsVisible = false;
					btnEliminarVehiculo.IsEnabled = true;
					await DisplayAlert("Error", "Error procesando los datos " + ex.Message, "Aceptar");
				}
			}
			else
			{
				ProcessingIndicator.IsVisible = false;
				btnEliminarVehiculo.IsEnabled = true;
				await DisplayAlert("Error", "Han ocurrido errores al guardar los datos, itente nuevamente " + Connection.ErrorMessage, "Aceptar");
			}
		}
	}

	void TextToUpper(object Sender, EventArgs Args)
	{
		// Sender must be an Entry or the cast throws; rewriting Text with its upper-case form
		// keeps the entry's content in capitals.
		Entry entry = (Entry)Sender;
		entry.Text = entry.Text.ToUpper();
	}
}
