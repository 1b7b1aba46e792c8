/*
 * Builds the profile-management page in code: a header, name and surname rows each with an edit
 * toggle, a read-only email field, new-password fields hidden at first, a current-password field
 * and a save button. All of it sits in a scrolling frame, with a dimmed busy overlay stacked over
 * it. The fields assigned here are the controls the handlers in the other part of the class read
 * and toggle, so InitializeComponent must run before anything touches them. Colors are bound to
 * properties of the page's binding context, and fonts are looked up in application resources.
 */
using System;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace CalmeTro.BackPages
{
    public partial class Perfil : ContentPage
    {
        /// <summary>
        /// Controls shared with the event handlers. Each one is created, and where needed wired to
        /// its handler, in InitializeComponent.
        /// </summary>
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

        /// <summary>
        /// Reads an application-wide resource by key and casts it to string. A resource that is not
        /// a string makes the cast throw.
        /// </summary>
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
            // The path "ColorText" resolves against the binding context that the label inherits
            // from the page.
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
            // The border is bound to the same color as the background, so the border blends into
            // the button.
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
    }
}
