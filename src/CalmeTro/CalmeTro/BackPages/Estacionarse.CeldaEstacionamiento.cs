namespace CalmeTro.BackPages {
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("..\\..\\..\\..\\..\\CalmeTro\\CalmeTro\\BackPages\\Estacionarse.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Estacionarse : global::Xamarin.Forms.ContentPage {
        
        private static readonly global::Xamarin.Forms.Color ColorTitulo = global::Xamarin.Forms.Color.FromRgb(41, 67, 143);
        private global::System.Diagnostics.Stopwatch stopWatch = new global::System.Diagnostics.Stopwatch();
        
        private static global::Xamarin.Forms.ViewCell CrearCeldaEstacionamiento() {
            var contenedor = new global::Xamarin.Forms.StackLayout {
                Orientation = global::Xamarin.Forms.StackOrientation.Vertical,
                Margin = new global::Xamarin.Forms.Thickness(10d)
            };
            
            var bloqueMatricula = new global::Xamarin.Forms.StackLayout { Orientation = global::Xamarin.Forms.StackOrientation.Vertical };
            bloqueMatricula.Children.Add(CrearTitulo("Activado para la Matrícula:"));
            var lblMatriculaList = CrearValor("lblMatriculaList", "Matricula", null, 18d, true);
            bloqueMatricula.Children.Add(lblMatriculaList);
            contenedor.Children.Add(bloqueMatricula);
            
            var bloqueInicio = new global::Xamarin.Forms.StackLayout { Orientation = global::Xamarin.Forms.StackOrientation.Vertical };
            bloqueInicio.Children.Add(CrearTitulo("Inicio:"));
            var lblInicioList = CrearValor("lblInicioList", "HoraInicio", "{0:dd/MM/yyyy} a las {0:hh:mm tt}", 16d, false);
            bloqueInicio.Children.Add(lblInicioList);
            contenedor.Children.Add(bloqueInicio);
            
            var bloqueFin = new global::Xamarin.Forms.StackLayout { Orientation = global::Xamarin.Forms.StackOrientation.Vertical };
            bloqueFin.Children.Add(CrearTitulo("Finaliza:"));
            var lblFinList = CrearValor("lblFinList", "HoraFin", "{0:dd/MM/yyyy} a las {0:hh:mm tt}", 16d, false);
            bloqueFin.Children.Add(lblFinList);
            contenedor.Children.Add(bloqueFin);
            
            return new global::Xamarin.Forms.ViewCell { View = contenedor };
        }
        
        private static global::Xamarin.Forms.Label CrearTitulo(string texto) {
            return new global::Xamarin.Forms.Label {
                Text = texto,
                TextColor = ColorTitulo,
                FontSize = 16d,
                FontAttributes = global::Xamarin.Forms.FontAttributes.Bold
            };
        }
        
        private static global::Xamarin.Forms.Label CrearValor(string nombre, string ruta, string formato, double tamano, bool negrita) {
            var etiqueta = new global::Xamarin.Forms.Label {
                StyleId = nombre,
                TextColor = global::Xamarin.Forms.Color.Black,
                FontSize = tamano
            };
            if (negrita) {
                etiqueta.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
            }
            etiqueta.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding(ruta, stringFormat: formato));
            return etiqueta;
        }
    }
}
