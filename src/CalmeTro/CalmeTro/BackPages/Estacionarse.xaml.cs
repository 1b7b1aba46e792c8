/*
 * Sets up the parking page and its live countdown. The constructor creates the lists bound to the
 * pickers, wires the custom-time entry, starts the async loaders and reads the saved selections.
 * CheckParking asks the server for active parkings; when there is one, it fills the info panel,
 * stores the start, end and bought time, and starts RunTimer. Each tick recomputes TimeRemmain
 * from HoraFinEstacionamiento, updates the countdown text and invalidates the canvas, whose paint
 * handler draws the arc gauge. CheckEndTime updates PercentageRun for the gauge colour, sends one
 * low-time notification and switches back to the form once time runs out, while stopWatch both
 * gates and ends the timer callback.
 */
#pragma warning disable
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Threading.Tasks;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using CalmeTro.Connections;
using CalmeTro.ResponseHandlers;
using CalmeTro.TypesClasses;
using CalmeTro.ServicesDep;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;

namespace CalmeTro.BackPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Estacionarse : ContentPage
	{
        /// <summary>
        /// Used only by CheckParking, which sets it back to null when done; the other requests use
        /// local connections.
        /// </summary>
        APIConnection Connection;
        ResponseHandler JSONResponse;
        /// <summary>
        /// Relative paths; each request appends one of them to App.URL.
        /// </summary>
        string CheckParkingEndPoint = "UsuarioFinal/api/Users/checkParking";
        string SetParkingEndPoint = "UsuarioFinal/api/Users/setParking";
        string GetSaldoMonederoEndPoint = "UsuarioFinal/api/Monederos/getSaldoMonedero";
        string EndPointGetEstados = "UsuarioFinal/api/Estados/getEstados";
        string EndPointGetMunicipios = "UsuarioFinal/api/Municipios/getMunicipios";
        string GetVehiculosEndPoint = "UsuarioFinal/api/Vehiculo/getVehiculos";
        string SetVehiculoEndPoint = "UsuarioFinal/api/Vehiculo/setVehiculo";
        string GetInfoBonoEndPoint = "UsuarioFinal/api/BonosUsuarios/GetInfo";
        string SetMatriculaEndPoint = "UsuarioFinal/api/BonosUsuarios/SetMatricula";

        /// <summary>
        /// Last selections used by SetDefaultParking. They are read from
        /// Application.Current.Properties in the constructor and rewritten after each accepted
        /// parking.
        /// </summary>
        private string LastEstado;
        private string LastMunicipio;
        private string LastVehiculo;
        private string LastFormaPago;
        private string LastTiempo;

        /// <summary>
        /// Seconds between RunTimer ticks.
        /// </summary>
        private const int defaultTimespan = 1;
		ProgressUtils progressUtils = new ProgressUtils();

		/// <summary>
		/// Back the state, municipality and vehicle pickers. The loaders fill them, and
		/// ListaMunicipios is replaced by a new list on each reload.
		/// </summary>
		List<string> ListaEstados, ListaMunicipios, ListaVehiculos;
		ObservableCollection<string> ListaHorasEstacionamiento, ListaFormasPago;

        public ObservableCollection<Parking> ListaEstacionamientos;
        public BonoUsuario Bono;

        bool IsCustomTime = false;
		/// <summary>
		/// Set true by CheckParking when the server returns at least one parking, and set false by
		/// CheckEndTime when the remaining time reaches zero.
		/// </summary>
		bool TieneEstacionamiento = false;
		/// <summary>
		/// Bought time in hours: CheckParking multiplies it by 3600 for TiempoMaximoEst, and
		/// CheckEndTime multiplies it by 60 for minutes.
		/// </summary>
		decimal TiempoDeEstacionamiento;
		DateTime HoraInicioEstacionamiento;
		DateTime HoraFinEstacionamiento;

		/// <summary>
		/// Starts as a zero TimeSpan, so RunTimer's first tick passes its TotalSeconds &gt;= 0
		/// check and computes the real value.
		/// </summary>
		TimeSpan TimeRemmain;
		/// <summary>
		/// DependencyService.Get returns null when no platform implementation is registered, which
		/// is why CheckEndTime checks it before use.
		/// </summary>
		ITimerService timerService = DependencyService.Get<ITimerService>();

        /// <summary>
        /// Ensures the low-time notification fires only once per page instance.
        /// </summary>
        bool NotifiedLowTime;

        /// <summary>
        /// The last paint event arguments, kept so drawGaugeAsync can reach the surface and its
        /// size.
        /// </summary>
        SKPaintSurfaceEventArgs args;
		/// <summary>
		/// Seconds left (TiempoRestanteEst) and total seconds bought (TiempoMaximoEst), used for
		/// the gauge's sweep angle and centre number. PercentageRun is the share of minutes still
		/// left, from 0 to 100.
		/// </summary>
		int TiempoRestanteEst;
		decimal TiempoMaximoEst;
		double PercentageRun;
		bool NotificadoNuevoTiempo;

		double CostoEstacionamiento;
		private string ReferenciaPagoTarjeta = "";
        /// <summary>
        /// The lists are created before the loaders start because each async void loader runs on
        /// the UI thread up to its first network await. Their continuations cannot resume until
        /// this constructor returns, so the Last* values read further down are already set when
        /// SetDefaultParking runs after the responses. GetDataMunicipio's Task is not awaited, so
        /// its config load finishes later in the same way.
        /// </summary>
        public Estacionarse ()
		{
            try
            {
                InitializeComponent();

                // One handler on three events recalculates the cost while typing, when the entry
                // loses focus and when return is pressed.
                txtOtroTiempoEstacionamiento.TextChanged += txtOtroTiempoEstacionamiento_TextChanged;
                txtOtroTiempoEstacionamiento.Unfocused += txtOtroTiempoEstacionamiento_TextChanged;
                txtOtroTiempoEstacionamiento.Completed += txtOtroTiempoEstacionamiento_TextChanged;


                ListaEstados = new List<string>();
                ListaMunicipios = new List<string>();
                ListaVehiculos = new List<string>();
                ListaFormasPago = new ObservableCollection<string>();

                // Only these two payment labels are offered; cmbFormaPago_SelectedIndexChanged
                // compares against them by exact text.
                ListaFormasPago.Add("Tiempo De Monedero");
                ListaFormasPago.Add("Tarjeta De Crédito/Débito");

                cmbFormaPago.ItemsSource = ListaFormasPago;

                ListaEstacionamientos = new ObservableCollection<Parking>();
                EstacionamientosList.ItemsSource = ListaEstacionamientos;
                // Each parking row is built by CrearCeldaEstacionamiento.
                EstacionamientosList.ItemTemplate = new DataTemplate(CrearCeldaEstacionamiento);

                ListaHorasEstacionamiento = new ObservableCollection<string>();
                BindingContext = new AppColors();

                JSONResponse = new ResponseHandler();

                CheckParking();
                GetEstados();
                GetVehiculos();

                GetDataMunicipio(App.Usuario.Id_municipio);


                txtTiempoEstacionamiento.ItemsSource = ListaHorasEstacionamiento;

                // An empty saved state falls back to the user's own state, and the municipality
                // below does the same.
                if (Convert.ToString(Application.Current.Properties["LastEstadoParking"]) != "")
                {
                    LastEstado = Convert.ToString(Application.Current.Properties["LastEstadoParking"]);
                }
                else
                {
                    LastEstado = App.Usuario.Estado;
                }

                if (Convert.ToString(Application.Current.Properties["LastMunicipioParking"]) != "")
                {
                    LastMunicipio = Convert.ToString(Application.Current.Properties["LastMunicipioParking"]);
                }
                else
                {
                    LastMunicipio = App.Usuario.Municipio;
                }

                // Restores the saved flag so a notice already shown is not repeated.
                NotificadoNuevoTiempo = Convert.ToBoolean(Application.Current.Properties["NotificadoNuevoTiempo"]);

                LastVehiculo = Convert.ToString(Application.Current.Properties["LastVehiculoParking"]);
                LastFormaPago = Convert.ToString(Application.Current.Properties["LastFormaPagoParking"]);
                LastTiempo = Convert.ToString(Application.Current.Properties["LastTiempoParking"]);


                // Chooses the municipality for the first balance load: the picker selection if
                // there is one, then the last used, then the user's own.
                string Municipio = "";

                if (cmbMunicipio.SelectedIndex != -1)
                {
                    Municipio = cmbMunicipio.SelectedItem.ToString();
                }
                else if (LastMunicipio != "")
                {
                    Municipio = LastMunicipio;
                }
                else
                {
                    Municipio = App.Usuario.Municipio;
                }

                GetSaldoMonedero(Municipio);
            }catch (Exception ex)
            {
                // Any failure during setup is shown with its message and source instead of
                // stopping the page.
                DisplayAlert("Error", ex.Message + " En " + ex.Source, "Aceptar");
            }
		}

		/// <summary>
		/// Coming back to the page with an active parking restarts the stopwatch and a new timer,
		/// because OnDisappearing stopped the previous one.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (TieneEstacionamiento && !stopWatch.IsRunning)
			{
				stopWatch.Start();
				RunTimer();
			}
		}

		/// <summary>
		/// Brings the end-of-time state up to date before leaving. Stopping stopWatch makes the
		/// RunTimer callback return false, which ends that Device timer.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			if (TieneEstacionamiento)
			{
				CheckEndTime();
			}

			stopWatch.Stop();
		}

        /// <summary>
        /// Waits for ConfigMunicipio to load the municipality settings, which SetConfigMunicipio
        /// reads through App.MunicipioConf. It then rebuilds the duration list and restores the
        /// last selections.
        /// </summary>
        async Task GetDataMunicipio(long IdMunicipio)
        {
            await ConfigMunicipio.GetConfigMunicipio(App.Usuario.Id_municipio, this);

            try
            {
                SetConfigMunicipio();
                SetDefaultParking();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message + " En " + ex.Source, "Ok");
            }

        }

        /// <summary>
        /// Fills the duration picker for the configured unit: "hr" gives 1 to 10 hours, and any
        /// other value gives 15, 30, 45, 60 and 120 minutes. Every item starts with its number,
        /// which the form parses from the first token.
        /// </summary>
        void SetConfigMunicipio()
        {
            ListaHorasEstacionamiento.Clear();

            if (App.MunicipioConf.Unidad == "hr")
            {
                ListaHorasEstacionamiento.Add("1 Hora");
                ListaHorasEstacionamiento.Add("2 Horas");
                ListaHorasEstacionamiento.Add("3 Horas");
                ListaHorasEstacionamiento.Add("4 Horas");
                ListaHorasEstacionamiento.Add("5 Horas");
                ListaHorasEstacionamiento.Add("6 Horas");
                ListaHorasEstacionamiento.Add("7 Horas");
                ListaHorasEstacionamiento.Add("8 Horas");
                ListaHorasEstacionamiento.Add("9 Horas");
                ListaHorasEstacionamiento.Add("10 Horas");

                lblLeyendaTiempoEstacionamiento.Text = "Horas";
            }
            else
            {
                ListaHorasEstacionamiento.Add("15 Minutos");
                ListaHorasEstacionamiento.Add("30 Minutos");
                ListaHorasEstacionamiento.Add("45 Minutos");
                ListaHorasEstacionamiento.Add("60 Minutos");
                ListaHorasEstacionamiento.Add("120 Minutos");

                lblLeyendaTiempoEstacionamiento.Text = "Minutos";
            }

            txtTiempoEstacionamiento.ItemsSource = ListaHorasEstacionamiento;
            
           
        }

        private async void AbrirEstacionarse(object Sender, EventArgs args)
        {
            await Navigation.PushAsync(new Estacionarse());
        }

        private async void AbrirPerfil(object Sender, EventArgs args)
        {
            await Navigation.PushAsync(new Perfil());
        }

        /// <summary>
        /// Clears the session flags in memory and in the saved properties. It then replaces
        /// MainPage with Login instead of pushing it, so the user cannot navigate back into the
        /// app.
        /// </summary>
        private void CerrarSesion(object Sender, EventArgs args)
        {
            App.UserLoged = false;
            Application.Current.Properties["KeepSessionActive"] = 0;
            App.KeepSessionActive = false;
            Application.Current.MainPage = new Login();
        }

        async void AbrirVehiculos(object Sender, EventArgs Args)
        {
            await Navigation.PushAsync(new Vehiculos());
        }

        private async void AbrirFormasPago(object Sender, EventArgs Args)
        {
            await Navigation.PushAsync(new TarjetaConfig());
        }

        private async void AbrirInfracciones(object Sender, EventArgs Args)
        {
            await Navigation.PushAsync(new Infracciones());
        }

        //SE EJECUTA CADA VEZ QUE SE ABRE LA PAGINA
        private async void CheckParking()
		{
			// The request identifies the user and municipality. The reply is parsed into Parking
			// entries, and the first entry drives the info panel and the timer.
			string municipio = App.Usuario.Id_municipio.ToString();

			ProcessingIndicator.IsVisible = true;

            StringContent stringContent = new StringContent(JsonConvert.SerializeObject(new { token = "12345", DataSet = new { Id_usuariof = App.Usuario.Id_usuariof, IdMunicipio = municipio, Parameter = 4 } }));

			Connection = new APIConnection(App.URL + CheckParkingEndPoint);
			await Connection.GetData(stringContent);

			if (!Connection.Error)
			{
				try {
                    JSONResponse = JsonConvert.DeserializeObject<ResponseHandler>(Connection.Response);

					if (string.IsNullOrEmpty(JSONResponse.Error))
					{
						List<Parking> tempList = JSONResponse.ParseJSONToParking(JSONResponse.ResponseBody, this);

						// With more than one active parking, the list is shown at 230 units per
						// row (210 plus 20 spacing), so 3 parkings give 690. The single-parking
						// info panel is hidden.
						if (tempList.Count > 1)
						{
							ListaEstacionamientos.Clear();

							for (int cont = 0; cont < tempList.Count; cont++)
							{
								ListaEstacionamientos.Add(tempList[cont]);
							}

							EstacionamientosList.HeightRequest = (210 * tempList.Count) + (20 * tempList.Count);

							PanelInfoEstacionado.IsVisible = false;
							PanelEstacionamientosList.IsVisible = true;
						}
						else
						{
							PanelEstacionamientosList.IsVisible = false;
						}

						if (tempList.Count > 0)
						{
							lblMatriculaEstacionamiento.Text = "Activado para el vehículo " + tempList[0].Matricula;
							// Dates are written in long es-MX form, and the start and end times
							// include "a las" plus a 12-hour clock.
							lblFechaActivacion.Text = tempList[0].FechaEstacionamiento.ToString("dddd dd \"de\" MMMM \"de\" yyyy", new CultureInfo("es-MX"));
							lblMunicipioActivacion.Text = tempList[0].Municipio;
							lblHoraActivacion.Text = tempList[0].HoraInicio.ToString("dddd dd \"de\" MMMM \"de\" yyyy \"a las\" hh:mm tt", new CultureInfo("es-MX"));
							lblHoraFinActivacion.Text = tempList[0].HoraFin.ToString("dddd dd \"de\" MMMM \"de\" yyyy \"a las\" hh:mm tt", new CultureInfo("es-MX"));
                            // Chooses the plural "Horas" only above one hour.
                            if (tempList[0].TiempoComprado > 1)
                            {
                                lblTiempo.Text = tempList[0].TiempoComprado.ToString() + " Horas";
                            }
                            else
                            {
                                
                                lblTiempo.Text = tempList[0].TiempoComprado.ToString() + " Hora";

                            }

							TiempoDeEstacionamiento = tempList[0].TiempoComprado;
							HoraInicioEstacionamiento = tempList[0].HoraInicio;
							HoraFinEstacionamiento = tempList[0].HoraFin;
							TieneEstacionamiento = true;

							// Total bought seconds; 2 hours give 7200.
							TiempoMaximoEst = TiempoDeEstacionamiento * 60 * 60;

							RunTimer();
						}
						else
						{
							await DisplayAlert("Error", "Ha ocurrido un error inesperado, intentelo de nuevo.", "Aceptar");
						}
					}
				}
				catch (Exception ex)
				{
					await DisplayAlert("Error", "Ocurrió un problema al actualizar los datos, intentelo nuevamente... " + ex.Message, "Aceptar");
				}
			}
			else
			{
				await DisplayAlert("Error", "Ha ocurrido un problema: " + Connection.ErrorMessage, "Aceptar");
			}

			// The shared connection is released so a later call starts fresh.
			Connection = null;
				
			// A page with an active parking hides the form and starts the gauge and stopwatch.
			// Without one, only the form is shown and the stopwatch is stopped.
			if (TieneEstacionamiento)
			{
				if (ListaEstacionamientos.Count > 1)
				{
					PanelInfoEstacionado.IsVisible = false;
				}
				else
				{
					PanelInfoEstacionado.IsVisible = true;
				}

				PanelEstacionarse.IsVisible = false;

				initiateProgressUpdate();

				if (!stopWatch.IsRunning)
				{
					stopWatch.Start();
				}
			}
			else
			{
				PanelEstacionarse.IsVisible = true;
				PanelInfoEstacionado.IsVisible = false;
				PanelEstacionamientosList.IsVisible = false;

				if (stopWatch.IsRunning)
				{
					stopWatch.Stop();
				}
			}

			ProcessingIndicator.IsVisible = false;
		}

		/// <summary>
		/// Device.StartTimer keeps calling the callback while it returns true, and it returns
		/// stopWatch.IsRunning, so stopping the stopwatch ends the loop. Each tick rebuilds the
		/// countdown text with singular or plural words; 1 hour, 5 minutes and 3 seconds show as
		/// "01 Hora 05 Minutos 03 Segundos". A day count is prefixed only when at least a day
		/// remains.
		/// </summary>
		private void RunTimer()
		{
			Device.StartTimer(new TimeSpan(0, 0, defaultTimespan), () =>
			{
				if (stopWatch.IsRunning)
				{
					if (stopWatch.Elapsed.TotalSeconds >= 1)
					{
						// This tests TimeRemmain from the previous tick. Once it turns negative,
						// the next tick takes the else branch, runs CheckEndTime and stops the
						// stopwatch.
						if (TieneEstacionamiento && (TimeRemmain.TotalSeconds >= 0))
						{
							TimeRemmain = HoraFinEstacionamiento - DateTime.Now;
							string DayWord = "";
							if (TimeRemmain.Days > 0)
							{
								if (TimeRemmain.Days == 1)
								{
									DayWord = " Dia ";
								}
								else
								{
									DayWord = " Dias ";
								}
							}

							string HoursWord;
							if (TimeRemmain.Hours == 1)
							{
								HoursWord = " Hora ";
							}
							else
							{
								HoursWord = " Horas ";
							}

							string MinutesWord;
							if (TimeRemmain.Minutes == 1)
							{
								MinutesWord = " Minuto ";
							}
							else
							{
								MinutesWord = " Minutos ";
							}

							string SegundosWord;
							if (TimeRemmain.Seconds == 1)
							{
								SegundosWord = " Segundo ";
							}
							else
							{
								SegundosWord = " Segundos ";
							}

							if (TimeRemmain.Days > 0)
							{
								lblTiempoRestante.Text = TimeRemmain.ToString("dd") + DayWord + TimeRemmain.ToString("hh") + HoursWord + TimeRemmain.ToString("mm") + MinutesWord + TimeRemmain.ToString("ss") + SegundosWord;
							}
							else
							{
								lblTiempoRestante.Text = TimeRemmain.ToString("hh") + HoursWord + TimeRemmain.ToString("mm") + MinutesWord + TimeRemmain.ToString("ss") + SegundosWord;
							}

							// Whole seconds left feed the gauge sweep and its centre number before
							// the canvas is redrawn.
							TiempoRestanteEst = (int)TimeRemmain.TotalSeconds;
							canvas.InvalidateSurface();

							CheckEndTime();
						}
						else
						{
							CheckEndTime();
							stopWatch.Stop();
						}
					}
				}

				return stopWatch.IsRunning;
			});
		}

		/// <summary>
		/// Works out the share of time left. For example, 30 minutes left of 2 hours gives 30 * 100
		/// / 120 = 25, which drawGaugeAsync uses to pick the arc colour.
		/// </summary>
		private void CheckEndTime()
		{
			
			double EstRemmain = TimeRemmain.TotalMinutes;
			double TotalEstMinutos = Convert.ToDouble(TiempoDeEstacionamiento * 60);

			PercentageRun = ((EstRemmain * 100) / TotalEstMinutos);

			// At 40 minutes or less, one local notification with the whole minutes left is
			// requested through timerService.
			if (TimeRemmain.TotalMinutes <= 40)
			{
				if (!NotifiedLowTime && timerService != null)
					timerService.RunTimer(1, 0, "Tiempo de estacionamiento", "Le quedan " + (int)TimeRemmain.TotalMinutes + " minutos de estacionamiento");
				NotifiedLowTime = true;
			}
			
			btnMasEstacionamiento.IsVisible = true;

			// When time is up, the flag is cleared, the form replaces the info panel and the
			// stopwatch stops.
			if (TimeRemmain.TotalMilliseconds <= 0)
			{
				TieneEstacionamiento = false;
				if (!TieneEstacionamiento)
				{
					PanelEstacionarse.IsVisible = true;
					PanelInfoEstacionado.IsVisible = false;
		           
					if (stopWatch.IsRunning)
					{
						stopWatch.Stop();
					}
				}
			}
		}

		private async void OnCanvasViewPaintSurfaceAsync(object sender, SKPaintSurfaceEventArgs e)
		{
			// Keeps the event arguments in the args field because drawGaugeAsync reads the surface
			// from there.
			args = e;
			await drawGaugeAsync();
		}

        /// <summary>
        /// Sizes are design units that progressUtils scales to the surface after setDevice gets its
        /// height and width. The arc sits in a square as wide as two scaled radii, centred
        /// horizontally and pushed down by the scaled top offset. A 260-degree background arc is
        /// drawn first, then an accent arc whose sweep comes from getSweepAngle. The accent colour
        /// depends on PercentageRun and the minutes left. Any drawing exception is swallowed, so a
        /// failed frame simply waits for the next invalidation.
        /// </summary>
        public async Task drawGaugeAsync()
        {
            int viewPortHeight = 150;
            int radius = 500;
            int strokeWidth = 25;
            int HoraFontSize = 220;
            int minuteFontSize = 70;
            int MessageFontSize = 80;
            int leyendaTextY = 200;
            int minutosTextY = 100;
            float startAngle = -220;
            float sweepAngle = 260;

            try
            {
                SKImageInfo info = args.Info;
                SKSurface surface = args.Surface;
                SKCanvas canvas = surface.Canvas;

                progressUtils.setDevice(info.Height, info.Width);

                canvas.Clear();

                float FactHeight = progressUtils.getFactoredHeight(viewPortHeight);
                int centroX = info.Width / 2;
                float fradious = progressUtils.getFactoredHeight(radius);
                int left = (int)(centroX - fradious);
                int top = (int)FactHeight;
                int right = (int)(centroX + fradious);
                int bottom = (int)(fradious + fradious + FactHeight);

                using SKPaint grayPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Xamarin.Forms.Color.FromHex("#c2c2d6").ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(strokeWidth),
                    StrokeCap = SKStrokeCap.Round
                };

                string barColor;
                // Colour rule: at least half the time left gives the first colour, otherwise 10 or
                // more minutes left give the second, and anything less gives the third.
                if (PercentageRun >= 50)
                {
                    barColor = "#05c782";

                }
                else if ((TimeRemmain.TotalMinutes >= 10 && PercentageRun <= 50))
                {
                    barColor = "#ffdb4d";
                }
                else
                {
                    barColor = "ff4d4d";
                }

                using SKPaint accentPaint = new SKPaint
                {
                    Style = SKPaintStyle.Stroke,
                    Color = Xamarin.Forms.Color.FromHex(barColor).ToSKColor(),
                    StrokeWidth = progressUtils.getFactoredWidth(strokeWidth),
                    StrokeCap = SKStrokeCap.Round
                };

                SKRect rect = new SKRect(left, top, right, bottom);
                using SKPath grayPath = new SKPath();
                grayPath.AddArc(rect, startAngle, sweepAngle);
                canvas.DrawPath(grayPath, grayPaint);

                using SKPath accentPath = new SKPath();

                accentPath.AddArc(rect, startAngle, progressUtils.getSweepAngle(Convert.ToInt32(TiempoMaximoEst), TiempoRestanteEst));
                canvas.DrawPath(accentPath, accentPaint);

                using (SKPaint hourtextPaint = new SKPaint())
                {
                    hourtextPaint.Style = SKPaintStyle.Fill;
                    hourtextPaint.IsAntialias = true;
                    hourtextPaint.Color = SKColor.Parse("#676a69");
                    hourtextPaint.TextAlign = SKTextAlign.Center;
                    hourtextPaint.TextSize = progressUtils.getFactoredHeight(HoraFontSize);
                    hourtextPaint.Typeface = SKTypeface.FromFamilyName("Arial", SKFontStyleWeight.Bold, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
                    // Integer division gives whole minutes, so 1830 seconds display as "30".
                    canvas.DrawText((TiempoRestanteEst / 60).ToString(), centroX, fradious + progressUtils.getFactoredHeight(minutosTextY), hourtextPaint);
                }

                using (SKPaint minutetextPaint = new SKPaint())
                {
                    minutetextPaint.Style = SKPaintStyle.Fill;
                    minutetextPaint.IsAntialias = true;
                    minutetextPaint.Color = SKColor.Parse("#676a69");
                    minutetextPaint.TextAlign = SKTextAlign.Center;
                    minutetextPaint.TextSize = progressUtils.getFactoredHeight(minuteFontSize);
                    canvas.DrawText("Minutos Restantes", centroX, fradious + progressUtils.getFactoredHeight(leyendaTextY), minutetextPaint);
                }


                using (SKPaint Messagetext = new SKPaint())
                {
                    Messagetext.Style = SKPaintStyle.Fill;
                    Messagetext.IsAntialias = true;
                    Messagetext.Color = SKColor.Parse("#e2797a");   // lightRed
                    Messagetext.TextAlign = SKTextAlign.Center;
                    Messagetext.TextSize = progressUtils.getFactoredHeight(MessageFontSize);
                }
            }
            catch (Exception ex)
            {

            }

        }
    }
}
