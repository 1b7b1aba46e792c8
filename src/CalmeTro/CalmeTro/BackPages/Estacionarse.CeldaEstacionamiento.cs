/*
 * Builds the list-cell template for the parking page: a vertical stack of three title and value
 * pairs showing plate, start time and end time. The value labels bind their Text to properties of
 * the cell's binding context, so each cell shows whichever item it is given. A shared helper gives
 * every title the same colour, size and bold style.
 */
using Xamarin.Forms;

namespace CalmeTro.BackPages {
    public partial class Estacionarse : ContentPage {
        
        private static readonly Color ColorTitulo = Color.FromRgb(41, 67, 143);
        private System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
        
        /// <summary>
        /// Each call builds a fresh set of views, so no label instance is shared between cells.
        /// </summary>
        private static ViewCell CrearCeldaEstacionamiento() {
            var contenedor = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(10d)
            };
            
            var bloqueMatricula = new StackLayout { Orientation = StackOrientation.Vertical };
            bloqueMatricula.Children.Add(CrearTitulo("Activado para la Matrícula:"));
            var lblMatriculaList = CrearValor("lblMatriculaList", "Matricula", null, 18d, true);
            bloqueMatricula.Children.Add(lblMatriculaList);
            contenedor.Children.Add(bloqueMatricula);
            
            var bloqueInicio = new StackLayout { Orientation = StackOrientation.Vertical };
            bloqueInicio.Children.Add(CrearTitulo("Inicio:"));
            // The format repeats argument 0 to print date and time; "hh" is a 12-hour clock, so
            // 14:05 shows as "02:05" followed by the culture's afternoon marker.
            var lblInicioList = CrearValor("lblInicioList", "HoraInicio", "{0:dd/MM/yyyy} a las {0:hh:mm tt}", 16d, false);
            bloqueInicio.Children.Add(lblInicioList);
            contenedor.Children.Add(bloqueInicio);
            
            var bloqueFin = new StackLayout { Orientation = StackOrientation.Vertical };
            bloqueFin.Children.Add(CrearTitulo("Finaliza:"));
            var lblFinList = CrearValor("lblFinList", "HoraFin", "{0:dd/MM/yyyy} a las {0:hh:mm tt}", 16d, false);
            bloqueFin.Children.Add(lblFinList);
            contenedor.Children.Add(bloqueFin);
            
            return new ViewCell { View = contenedor };
        }
        
        private static Label CrearTitulo(string texto) {
            return new Label {
                Text = texto,
                TextColor = ColorTitulo,
                FontSize = 16d,
                FontAttributes = FontAttributes.Bold
            };
        }
        
        /// <summary>
        /// When formato is null the bound value uses its default string conversion; nombre only
        /// sets StyleId and does not affect what is displayed.
        /// </summary>
        private static Label CrearValor(string nombre, string ruta, string formato, double tamano, bool negrita) {
            var etiqueta = new Label {
                StyleId = nombre,
                TextColor = Color.Black,
                FontSize = tamano
            };
            if (negrita) {
                etiqueta.FontAttributes = FontAttributes.Bold;
            }
            etiqueta.SetBinding(Label.TextProperty, new Binding(ruta, stringFormat: formato));
            return etiqueta;
        }
    }
}
