using System;
using System.Diagnostics;
using GestionarUsuarios.Model;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;

namespace CalmeTro.BackPages
{
    public partial class Perfil : ContentPage
    {
        private ImageButton btnCambiarNombreImage;
        private Button btnCambiarNombre;
        private Entry txtNombre;
        private ImageButton btnCambiarApellidosImage;
        private Button btnCambiarApellidos;
        private Entry txtApellidos;
        private Entry txtEmail;
        private Button btnCambiarPassword;
        private StackLayout LayoutNewPass;
        private Entry txtNewPassword;
        private StackLayout LayoutConfirmNewPass;
        private Entry txtConfirmNewPassword;
        private Entry txtPassword;
        private Button btnGuardarCambios;
        private AbsoluteLayout ProcessingIndicator;

        private Boolean isPasswordCorrect;
        private Boolean isNameCorrect;
        private Boolean isLastNameCorrect;
        private Boolean isConfirmNewPasswordCorrect;
        private Boolean isNewPasswordCorrect = true;
        private User user;
        public Perfil(User user)
        {
            InitializeComponent();
            this.user = user;
            LoadData();
        }

        /// <summary>
        /// Construye la interfaz de la pagina de gestion del perfil.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Gestión del Perfil";

            // Cabecera con titulo e imagen
            var lblTitulo = CrearEtiqueta("Gestionar Perfil", Device.GetNamedSize(NamedSize.Large, typeof(Label)), "CantarellBold");
            lblTitulo.VerticalOptions = LayoutOptions.FillAndExpand;
            lblTitulo.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblTitulo.HorizontalTextAlignment = TextAlignment.Center;

            var layoutTitulo = new StackLayout { Children = { lblTitulo } };
            FlexLayout.SetShrink(layoutTitulo, 20f);

            var layoutImagen = new StackLayout
            {
                WidthRequest = 90,
                HeightRequest = 90,
                Children =
                {
                    new Image
                    {
                        Source = "ActivityPerfil.png",
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill,
                        BackgroundColor = Color.Transparent
                    }
                }
            };

            var cabecera = new StackLayout
            {
                Children =
                {
                    new FlexLayout
                    {
                        Direction = FlexDirection.Row,
                        JustifyContent = FlexJustify.SpaceAround,
                        AlignItems = FlexAlignItems.Center,
                        Wrap = FlexWrap.NoWrap,
                        Children = { layoutTitulo, layoutImagen }
                    }
                }
            };

            // Nombre
            var lblNombre = CrearEtiqueta("Nombre: ", 20, "CantarellBold");
            lblNombre.FontAttributes = FontAttributes.Bold;
            lblNombre.VerticalOptions = LayoutOptions.CenterAndExpand;

            btnCambiarNombreImage = CrearBotonImagen();
            btnCambiarNombreImage.Clicked += CambiarNombre;

            btnCambiarNombre = CrearBoton("Cambiar", 15);
            btnCambiarNombre.IsVisible = false;
            btnCambiarNombre.Clicked += CambiarNombre;

            txtNombre = CrearCampo(false);
            txtNombre.VerticalOptions = LayoutOptions.CenterAndExpand;
            txtNombre.IsEnabled = false;
            txtNombre.Unfocused += ValidarNombre;
            txtNombre.Completed += ValidarNombre;

            var layoutNombre = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { lblNombre, btnCambiarNombreImage, btnCambiarNombre }
                    },
                    txtNombre
                }
            };

            // Apellidos
            var lblApellidos = CrearEtiqueta("Apellidos: ", 20, "CantarellBold");
            lblApellidos.FontAttributes = FontAttributes.Bold;
            lblApellidos.VerticalOptions = LayoutOptions.CenterAndExpand;

            btnCambiarApellidosImage = CrearBotonImagen();
            btnCambiarApellidosImage.Clicked += CambiarApellidos;

            btnCambiarApellidos = CrearBoton("Cambiar Apellidos", 15);
            btnCambiarApellidos.IsVisible = false;
            btnCambiarApellidos.Clicked += CambiarApellidos;

            txtApellidos = CrearCampo(false);
            txtApellidos.VerticalOptions = LayoutOptions.CenterAndExpand;
            txtApellidos.IsEnabled = false;
            txtApellidos.Unfocused += ValidarApellidos;
            txtApellidos.Completed += ValidarApellidos;

            var layoutApellidos = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { lblApellidos, btnCambiarApellidosImage, btnCambiarApellidos }
                    },
                    txtApellidos
                }
            };

            // Correo
            var lblCorreo = CrearEtiqueta("Correo: ", 20, "CantarellBold");
            lblCorreo.FontAttributes = FontAttributes.Bold;
            lblCorreo.VerticalOptions = LayoutOptions.CenterAndExpand;

            txtEmail = CrearCampo(false);
            txtEmail.VerticalOptions = LayoutOptions.CenterAndExpand;
            txtEmail.IsEnabled = false;

            var layoutCorreo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { lblCorreo, txtEmail }
            };

            // Cambiar contraseña
            btnCambiarPassword = CrearBoton("Cambiar Contraseña", 15);
            btnCambiarPassword.Clicked += BtnCambiarPasswordCliked;

            var layoutCambiarPassword = new StackLayout
            {
                Margin = new Thickness(10),
                Children = { btnCambiarPassword }
            };

            // Nueva contraseña
            var lblNewPassword = CrearEtiqueta("Nueva Contraseña: ", 18, "CantarellNormal");
            lblNewPassword.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtNewPassword = CrearCampo(true);
            txtNewPassword.HorizontalOptions = LayoutOptions.FillAndExpand;
            txtNewPassword.Unfocused += ValidarNewPassword;
            txtNewPassword.Completed += ValidarNewPassword;

            LayoutNewPass = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                IsVisible = false,
                Children = { lblNewPassword, txtNewPassword }
            };

            // Confirmar nueva contraseña
            var lblConfirmNewPassword = CrearEtiqueta("Confirmar Nueva Contraseña: ", 18, "CantarellNormal");
            lblConfirmNewPassword.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtConfirmNewPassword = CrearCampo(true);
            txtConfirmNewPassword.HorizontalOptions = LayoutOptions.FillAndExpand;
            txtConfirmNewPassword.Unfocused += ValidarConfirmNewPassword;
            txtConfirmNewPassword.Completed += ValidarConfirmNewPassword;

            LayoutConfirmNewPass = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                IsVisible = false,
                Children = { lblConfirmNewPassword, txtConfirmNewPassword }
            };

            // Aviso
            var lblContinuar = CrearEtiqueta("Para Continuar Ingrese Su Contraseña", 18, "CantarellBold");
            lblContinuar.FontAttributes = FontAttributes.Bold;
            lblContinuar.HorizontalOptions = LayoutOptions.CenterAndExpand;

            var layoutContinuar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { lblContinuar }
            };

            // Contraseña actual
            var lblPassword = CrearEtiqueta("Contraseña Actual: ", 18, "CantarellNormal");
            lblPassword.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtPassword = CrearCampo(true);
            txtPassword.HorizontalOptions = LayoutOptions.FillAndExpand;
            txtPassword.Unfocused += ValidarPasswordActual;
            txtPassword.Completed += ValidarPasswordActual;

            var layoutPassword = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { lblPassword, txtPassword }
            };

            // Guardar cambios
            btnGuardarCambios = CrearBoton("Guardar Cambios", 25);
            btnGuardarCambios.IsVisible = false;
            btnGuardarCambios.HeightRequest = 50;
            btnGuardarCambios.Clicked += GuardarCambios;

            var layoutGuardar = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 20),
                Children = { btnGuardarCambios }
            };

            var contenido = new FlexLayout
            {
                Direction = FlexDirection.Column,
                AlignContent = FlexAlignContent.Stretch,
                Children =
                {
                    cabecera,
                    layoutNombre,
                    layoutApellidos,
                    layoutCorreo,
                    layoutCambiarPassword,
                    LayoutNewPass,
                    LayoutConfirmNewPass,
                    layoutContinuar,
                    layoutPassword,
                    layoutGuardar
                }
            };

            var marco = new Frame
            {
                CornerRadius = 8,
                Padding = new Thickness(5),
                Margin = new Thickness(5),
                Content = contenido
            };
            marco.SetBinding(VisualElement.BackgroundColorProperty, "ColorBackgroundWidget");

            var scroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = marco
            };
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);

            // Indicador de carga
            var indicador = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true
            };
            indicador.SetBinding(ActivityIndicator.ColorProperty, "ColorText");
            AbsoluteLayout.SetLayoutBounds(indicador, new Rectangle(0.5, 0.5, 0.1, 0.1));
            AbsoluteLayout.SetLayoutFlags(indicador, AbsoluteLayoutFlags.All);

            ProcessingIndicator = new AbsoluteLayout
            {
                BackgroundColor = new Color(0, 0, 0, 0.13333334),
                IsVisible = false,
                Children = { indicador }
            };
            AbsoluteLayout.SetLayoutBounds(ProcessingIndicator, new Rectangle(0.5, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(ProcessingIndicator, AbsoluteLayoutFlags.All);

            var principal = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { scroll, ProcessingIndicator }
            };

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        Margin = new Thickness(10),
                        Children = { principal }
                    }
                }
            };
        }

        private static string Recurso(string clave)
        {
            return (string)Application.Current.Resources[clave];
        }

        private static Label CrearEtiqueta(string texto, double tamano, string fuente)
        {
            var etiqueta = new Label
            {
                Text = texto,
                FontSize = tamano,
                FontFamily = Recurso(fuente)
            };
            etiqueta.SetBinding(Label.TextColorProperty, "ColorText");
            return etiqueta;
        }

        private static Entry CrearCampo(bool esPassword)
        {
            var campo = new Entry
            {
                IsPassword = esPassword,
                FontSize = 18,
                FontFamily = Recurso("CantarellNormal")
            };
            campo.SetBinding(Entry.TextColorProperty, "ColorText");
            return campo;
        }

        private static Button CrearBoton(string texto, double tamano)
        {
            var boton = new Button
            {
                Text = texto,
                CornerRadius = 8,
                FontAttributes = FontAttributes.Bold,
                FontSize = tamano,
                FontFamily = Recurso("CantarellBold")
            };
            boton.SetBinding(Button.TextColorProperty, "ColorTextButton");
            boton.SetBinding(VisualElement.BackgroundColorProperty, "ColorBackgroundButton");
            boton.SetBinding(Button.BorderColorProperty, "ColorBackgroundButton");
            return boton;
        }

        private static ImageButton CrearBotonImagen()
        {
            return new ImageButton
            {
                Source = "lapizNoFilled",
                HeightRequest = 50,
                WidthRequest = 50,
                BorderColor = Color.Transparent,
                BackgroundColor = Color.Transparent
            };
        }

        private async void LoadData()
        {
            try
            {
                ProcessingIndicator.IsVisible = true;
                LlenarCampos();

            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error al cargar los datos" + ex);
                await DisplayAlert("Error ", "Error al cargar los datos" + ex, "Ok");
            }
            finally
            {

                ProcessingIndicator.IsVisible = false;
            }
        }
        public void LlenarCampos()
        {
            txtNombre.Text = user.Name;
            txtApellidos.Text = user.LastName;
            txtEmail.Text = user.Email;
            txtPassword.Text="";


        }

        /// <summary>
        /// Metodo encargado de preparar los componentes para poder modificar y reescribir su nombre de usuario.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CambiarNombre(object sender, EventArgs e)
        {
            var AbrirCerrarCambiarNombre = btnCambiarNombre.IsVisible;
            
            AbrirCerrarModificarInformacion(AbrirCerrarCambiarNombre, "lapizNoFilled","Cambiar");
            
            txtNombre.IsEnabled = !AbrirCerrarCambiarNombre;
            
            AbrirCerrarCampo(txtPassword, btnGuardarCambios, !AbrirCerrarCambiarNombre);
          
        }
        /// <summary>
        /// Metodo encargado de preparar los componentes para poder modificar y reescribir su apellido.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CambiarApellidos(object sender, EventArgs e)
        {
            var AbrirCerrarCambiarApellidos = btnCambiarApellidos.IsVisible;

            AbrirCerrarModificarInformacion(AbrirCerrarCambiarApellidos, "lapizNoFilled", "Cambiar Apellidos");

            txtApellidos.IsEnabled = !AbrirCerrarCambiarApellidos;

            AbrirCerrarCampo(txtPassword, btnGuardarCambios, !AbrirCerrarCambiarApellidos);
        }
         
        /// <summary>
        /// Metodo encargado de preparar los componentes para poder modificar y reescribir su Password.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BtnCambiarPasswordCliked(System.Object sender, System.EventArgs e)
        {
            var BoolCambiarPassword = btnCambiarPassword.IsVisible;
            
            AbrirCerrarModificarInformacion(BoolCambiarPassword,null,"Cambiar Contraseña");
            
            btnCambiarPassword.BackgroundColor = BoolCambiarPassword ? Color.FromHex("#FF444F"): Color.FromHex("#FF876C");
            
            AbrirCerrarCampo(LayoutNewPass, btnGuardarCambios, !BoolCambiarPassword);
            
            AbrirCerrarCampo(LayoutConfirmNewPass, btnGuardarCambios, !BoolCambiarPassword);
            
            AbrirCerrarCampo(LayoutConfirmNewPass, btnGuardarCambios, !BoolCambiarPassword);
           
        }
         

        /// <summary>
        /// Metodo encargado de preparar los componentes para poder modificar y reescribir su Informacion.
        /// </summary>
        /// <param name="abrircerrar"></param>
        /// <param name="imagen"></param>
        /// <param name="TextButton"></param>
        private void AbrirCerrarModificarInformacion(Boolean abrircerrar,String imagen, String TextButton ) 
        {
            btnCambiarNombre.Text = abrircerrar ? "Cancelar" : TextButton;
            btnCambiarNombre.BackgroundColor = abrircerrar ? Color.FromHex("#FF444F"):Color.FromHex("#FF876C");
            btnCambiarNombre.IsVisible = !abrircerrar;
            btnCambiarNombreImage.Source = abrircerrar ?"cancelar.png" : imagen;
        }
         


        /// <summary>
        /// Metodo encargado de habilitar la visibilidad para modificar informacion
        /// </summary>
        /// <param name="view"></param>
        /// <param name="secondView"></param>
        /// <param name="abrircerrar"></param>
        private void AbrirCerrarCampo(VisualElement view,VisualElement secondView, Boolean abrircerrar) 
        {
            view.IsVisible = abrircerrar;
            secondView.IsVisible = abrircerrar;
        }


        /// <summary>
        /// Metodo encargado de guardar los nuevos cambios y efectuar las validaciones precias.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void GuardarCambios(object sender, EventArgs e)
        {
            try
            {
                ProcessingIndicator.IsVisible = true;

                if (!LayoutNewPass.IsVisible) isNewPasswordCorrect = true;

                if (isNameCorrect && isLastNameCorrect && isPasswordCorrect && (!LayoutConfirmNewPass.IsVisible || isConfirmNewPasswordCorrect) && isNewPasswordCorrect)
                {
                    
                    user.Name = txtNombre.Text;
                    user.LastName = txtApellidos.Text;
                    user.Password = LayoutNewPass.IsVisible? txtNewPassword.Text:user.Password;


                    var respuesta = await MyWebService.UpdateUserAsync(user);

                    if (respuesta == System.Net.HttpStatusCode.OK)  
                    {
                      await DisplayAlert("Usuario Modificado", "Modificado exitosamente", "Ok" );
                    }
                    else
                    {
                        await DisplayAlert("Error al modificar", "Vuelve a intentarlo mas tarde", "Ok");
                    }

                }
                else
                {
                    await DisplayAlert("Error al Guardar", "Completa toda la informacion correctamente", "ok");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error al cargar los datos" + ex);
                await DisplayAlert("Error ", "Error al cargar los datos" + ex, "Ok");
            }
            finally
            {
                ProcessingIndicator.IsVisible = false;
            }
        }
         

        //Metodos Validaciones Campos

        /// <summary>
        /// Metodo encargado de validar el campo Nombre
        /// </summary>
        private void ValidarNombre(object sender, EventArgs e)
        {

            if (string.IsNullOrEmpty(txtNombre.Text))
            {
                txtNombre.BackgroundColor = Color.FromHex("#ffdede");
                isNameCorrect = false;

            }
            else
            {
                txtNombre.BackgroundColor = Color.FromHex("#deffde");
                isNameCorrect = true;
            }

        }

        /// <summary>
        /// Metodo encargado de validar el campo Apellido
        /// </summary>
        private void ValidarApellidos(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtApellidos.Text))
            {
                txtApellidos.BackgroundColor = Color.FromHex("#ffdede");
                isLastNameCorrect = false;

            }
            else
            {
                txtApellidos.BackgroundColor = Color.FromHex("#deffde");
                isLastNameCorrect = true;
            }
        }


        /// <summary>
        /// Metodo encargado de validar el campo Password actual
        /// </summary>
        private void ValidarPasswordActual(object sender, EventArgs e)
        {
            if (txtPassword.Text != null)
            {

                if (Cryptography.Encriptador.EncriptarSHA1(txtPassword.Text) == user.Password)
                {
                    isPasswordCorrect = true;
                    txtPassword.BackgroundColor = Color.FromHex("#deffde");
                }
                else
                {
                    txtPassword.BackgroundColor = Color.FromHex("#ffdede");
                    isPasswordCorrect = false;
                }
            }
            else
            {
                txtPassword.BackgroundColor = Color.FromHex("#ffdede");
                isPasswordCorrect = false;
            }
        }

        /// <summary>
        /// Metodo encargado de hacer la validacion del campo nuveva contraseña
        /// </summary>
        private void ValidarNewPassword(object sender, EventArgs e)
        {
            if (txtNewPassword.Text != null)
            {
                
                    if (LayoutNewPass.IsVisible && Cryptography.Encriptador.EncriptarSHA1(txtNewPassword.Text) != user.Password)
                    {
                        isNewPasswordCorrect = true;
                        txtNewPassword.BackgroundColor = Color.FromHex("#deffde");   
                    }
                    else
                    {
                        txtNewPassword.BackgroundColor = Color.FromHex("#ffdede");
                        isNewPasswordCorrect = false;
                    }
                
            }
            else
            {
                if (LayoutNewPass.IsVisible)
                {
                    txtNewPassword.BackgroundColor = Color.FromHex("#ffdede");
                    isNewPasswordCorrect = false;
                }

            }
        }


        /// <summary>
        /// Metodo encargado de hacer la validacion del campo  para confirmar la nueva contraseña
        /// </summary>
        private void ValidarConfirmNewPassword(object sender, EventArgs e)
        {
                if (txtConfirmNewPassword.Text != null)
                {
                    if (LayoutConfirmNewPass.IsVisible && (Cryptography.Encriptador.EncriptarSHA1(txtConfirmNewPassword.Text) == Cryptography.Encriptador.EncriptarSHA1(txtNewPassword.Text)))
                    {
                        isConfirmNewPasswordCorrect = true;
                        txtConfirmNewPassword.BackgroundColor = Color.FromHex("#deffde");
                    }
                    else
                    {
                        txtConfirmNewPassword.BackgroundColor = Color.FromHex("#ffdede");
                        isConfirmNewPasswordCorrect = false;
                    }
                }
                else
                {
                    if (LayoutConfirmNewPass.IsVisible)
                    {
                        txtConfirmNewPassword.BackgroundColor = Color.FromHex("#ffdede");
                        isConfirmNewPasswordCorrect = false;
                    }

                }
        }


    }
}
