/*
 * Builds the infraction detail page in code: a framed, scrolling card with vehicle and infraction
 * sections whose value labels start with no text. A hidden translucent overlay with a spinner is
 * stacked over the card in an AbsoluteLayout. Colours come from bindings to the page's binding
 * context, and fonts come from application resources looked up by key.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using System.Runtime.CompilerServices;

namespace CalmeTro.BackPages
{
    public partial class InfraccionesDetail : ContentPage
    {
        /// <summary>
        /// Value labels are created with null text, and each is placed beside its bold title by
        /// CrearFila.
        /// </summary>
        private Label lblMatricula;
        private Label lblMarca;
        private Label lblModelo;
        private Label lblColor;
        private Label lblFolio;
        private Label lblMunicipio;
        private Label lblFechaInfraccion;
        private Label lblHoraInfracción;
        private Label lblDescripcionInfraccion;
        private Label lblPagadaInfraccion;
        private Image imgInfraccion;
        private Grid gridImagen;
        private Button btnPagarInfraccion;
        private StackLayout PanelInfracion;
        /// <summary>
        /// Starts hidden; it is added after the scroll view, so when shown it draws over the whole
        /// page.
        /// </summary>
        private AbsoluteLayout ProcessingIndicator;

        public InfraccionesDetail()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Title = "Detalle De Infracción";

            var tituloInfracciones = CrearEtiqueta("Infracciones", NamedSize.Large, "CantarellBold", false);
            tituloInfracciones.VerticalTextAlignment = TextAlignment.Center;
            tituloInfracciones.VerticalOptions = LayoutOptions.FillAndExpand;
            tituloInfracciones.HorizontalOptions = LayoutOptions.FillAndExpand;

            var contenedorTitulo = new StackLayout { Children = { tituloInfracciones } };
            FlexLayout.SetShrink(contenedorTitulo, 20f);

            var contenedorIcono = new StackLayout
            {
                HeightRequest = 90,
                WidthRequest = 90,
                Children =
                {
                    new Image
                    {
                        Source = "Infraccion.png",
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill,
                        BackgroundColor = Color.Transparent
                    }
                }
            };

            var encabezado = new StackLayout
            {
                Margin = new Thickness(10),
                Children =
                {
                    new FlexLayout
                    {
                        Direction = FlexDirection.Row,
                        JustifyContent = FlexJustify.SpaceAround,
                        AlignItems = FlexAlignItems.Center,
                        Wrap = FlexWrap.NoWrap,
                        Children = { contenedorTitulo, contenedorIcono }
                    }
                }
            };

            lblMatricula = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);
            lblMarca = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);
            lblModelo = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);
            lblColor = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);

            var datosVehiculo = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                Children =
                {
                    CrearEncabezado("Datos del Vehículo."),
                    CrearFila(StackOrientation.Horizontal, "Matrícula: ", lblMatricula),
                    CrearFila(StackOrientation.Horizontal, "Marca: ", lblMarca),
                    CrearFila(StackOrientation.Horizontal, "Modelo: ", lblModelo),
                    CrearFila(StackOrientation.Horizontal, "Color: ", lblColor)
                }
            };

            lblFolio = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);
            lblMunicipio = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);
            lblFechaInfraccion = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);
            lblHoraInfracción = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);
            lblDescripcionInfraccion = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);
            lblDescripcionInfraccion.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblPagadaInfraccion = CrearEtiqueta(null, NamedSize.Medium, "CantarellNormal", false);

            var tituloImagen = CrearEtiqueta("Imagen", NamedSize.Medium, "CantarellBold", true);
            tituloImagen.HorizontalTextAlignment = TextAlignment.Center;
            tituloImagen.HorizontalOptions = LayoutOptions.CenterAndExpand;
            tituloImagen.VerticalOptions = LayoutOptions.CenterAndExpand;
            Grid.SetRow(tituloImagen, 0);

            imgInfraccion = new Image
            {
                Source = "",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                HeightRequest = 250
            };

            var contenedorImagen = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children = { imgInfraccion }
            };
            Grid.SetRow(contenedorImagen, 1);

            gridImagen = new Grid
            {
                Margin = new Thickness(10),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(4, GridUnitType.Star) }
                },
                Children = { tituloImagen, contenedorImagen }
            };

            btnPagarInfraccion = new Button
            {
                Text = "Pagar",
                CornerRadius = 8,
                HeightRequest = 50,
                Font = Font.SystemFontOfSize(25, FontAttributes.Bold),
                FontFamily = Fuente("CantarellBold"),
                IsVisible = false
            };
            btnPagarInfraccion.SetBinding(Button.TextColorProperty, "ColorTextButton");
            btnPagarInfraccion.SetBinding(VisualElement.BackgroundColorProperty, "ColorBackgroundButton");
            btnPagarInfraccion.SetBinding(Button.BorderColorProperty, "ColorBackgroundButton");
            btnPagarInfraccion.Clicked += InfPago_Clicked;

            var datosInfraccion = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20),
                Children =
                {
                    CrearEncabezado("Datos De La Infracción."),
                    CrearFila(StackOrientation.Horizontal, "Folio: ", lblFolio),
                    CrearFila(StackOrientation.Horizontal, "Municipio: ", lblMunicipio),
                    CrearFila(StackOrientation.Horizontal, "Fecha: ", lblFechaInfraccion),
                    CrearFila(StackOrientation.Horizontal, "Hora: ", lblHoraInfracción),
                    CrearFila(StackOrientation.Vertical, "Descripcion: ", lblDescripcionInfraccion),
                    CrearFila(StackOrientation.Horizontal, "Pagado: ", lblPagadaInfraccion),
                    gridImagen,
                    new StackLayout
                    {
                        Margin = new Thickness(0, 15, 0, 15),
                        Children = { btnPagarInfraccion }
                    }
                }
            };

            PanelInfracion = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10),
                Children = { datosVehiculo, datosInfraccion }
            };

            var marco = new Frame
            {
                CornerRadius = 8f,
                Padding = new Thickness(5),
                Margin = new Thickness(5),
                Content = new FlexLayout
                {
                    Direction = FlexDirection.Column,
                    AlignContent = FlexAlignContent.Start,
                    Children = { encabezado, PanelInfracion }
                }
            };
            marco.SetBinding(VisualElement.BackgroundColorProperty, "ColorBackgroundWidget");

            var desplazamiento = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = marco
            };
            AbsoluteLayout.SetLayoutBounds(desplazamiento, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(desplazamiento, AbsoluteLayoutFlags.All);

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

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        Children =
                        {
                            new AbsoluteLayout
                            {
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Children = { desplazamiento, ProcessingIndicator }
                            }
                        }
                    }
                }
            };
        }

        private static string Fuente(string clave)
        {
            // The cast throws if the resource under this key is not a string.
            return (string)Application.Current.Resources[clave];
        }

        private static Label CrearEtiqueta(string texto, NamedSize tamano, string claveFuente, bool negrita)
        {
            var etiqueta = new Label
            {
                Text = texto,
                FontSize = Device.GetNamedSize(tamano, typeof(Label)),
                FontFamily = Fuente(claveFuente)
            };
            if (negrita)
            {
                etiqueta.FontAttributes = FontAttributes.Bold;
            }
            // Every label built here takes its colour from the binding context's ColorText.
            etiqueta.SetBinding(Label.TextColorProperty, "ColorText");
            return etiqueta;
        }

        private static Label CrearEncabezado(string texto)
        {
            var etiqueta = CrearEtiqueta(texto, NamedSize.Large, "CantarellBold", true);
            etiqueta.HorizontalOptions = LayoutOptions.CenterAndExpand;
            etiqueta.HorizontalTextAlignment = TextAlignment.Center;
            etiqueta.Margin = new Thickness(10);
            return etiqueta;
        }

        /// <summary>
        /// A vertical orientation puts the value under its title, which is how the description row
        /// is laid out.
        /// </summary>
        private static StackLayout CrearFila(StackOrientation orientacion, string titulo, Label valor)
        {
            return new StackLayout
            {
                Orientation = orientacion,
                Children =
                {
                    CrearEtiqueta(titulo, NamedSize.Medium, "CantarellBold", true),
                    valor
                }
            };
        }
    }
}
