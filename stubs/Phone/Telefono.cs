// Stand-in for the phone itself: it plays the launcher (starts the activity marked MainLauncher, as Android
// does), shows the screen as text and turns a user's commands into the gestures the platform sends the views.
using System.Reflection;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace CalmeTro.Phone
{
    public class Telefono
    {
        readonly HashSet<Android.App.Notification> notificacionesVistas = new HashSet<Android.App.Notification>();
        int erroresVistos;

        static Android.App.AlarmManager Alarmas
            => (Android.App.AlarmManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AlarmService);

        // Starts the app from the launcher, as tapping its icon does.
        public string Encender()
        {
            BucleUI.Reiniciar();
            notificacionesVistas.UnionWith(Android.App.NotificationManager.FromContext(Android.App.Application.Context).Publicadas);
            BucleUI.Ejecutar(() => Android.App.Activity.Launch(typeof(CalmeTro.Droid.MainActivity).Assembly));
            return Pantalla();
        }

        public string Ejecutar(string linea)
        {
            var partes = linea.Trim().Split(' ', 2);
            var resto = partes.Length > 1 ? partes[1].Trim() : "";
            string aviso = null;
            BucleUI.Ejecutar(() => aviso = Orden(partes[0].ToLowerInvariant(), resto));
            // Due alarms are delivered only here, once after each command. An alarm's notification
            // therefore shows on the screen printed for the first command run after its time,
            // where a real phone delivers it at that time with no input.
            BucleUI.Ejecutar(() => Alarmas.EntregarPendientes());
            return (aviso != null ? "(" + aviso + ")\n" : "") + Pantalla();
        }

        string Orden(string orden, string resto)
        {
            var alerta = Xamarin.Forms.Pantalla.Alertas.FirstOrDefault();
            if (alerta != null && orden != "answer" && orden != "wait") return "responda primero la alerta";
            string nombre = resto.Split(' ', 2)[0], texto = resto.Contains(' ') ? resto.Split(' ', 2)[1] : "";
            switch (orden)
            {
                case "answer":
                    if (alerta == null) return "no hay alerta";
                    var boton = new[] { alerta.Aceptar, alerta.Cancelar }.FirstOrDefault(b => string.Equals(b, resto, StringComparison.OrdinalIgnoreCase));
                    if (boton == null) return "la alerta no tiene el botón " + resto;
                    alerta.Responder(boton);
                    return null;
                case "type":
                    // The whole text is set in one step between focus and unfocus, so the entry's
                    // text changes once, where typing on a phone keyboard changes it once per key.
                    return Vista<Entry>(nombre, e => { e.Focus(); e.Text = texto; e.Unfocus(); });
                case "enter":
                    return Vista<Entry>(nombre, e => e.SendCompleted());
                case "pick":
                    return Vista<Picker>(nombre, p =>
                    {
                        p.Focus();
                        if (p.Items.Contains(texto)) p.SelectedIndex = p.Items.IndexOf(texto);
                        p.Unfocus();
                    });
                case "toggle":
                    return Vista<Switch>(nombre, s => s.IsToggled = !s.IsToggled);
                case "row":
                    return Vista<ListView>(nombre, l => { if (int.TryParse(texto, out var n) && n >= 1 && n <= l.Elementos.Count) l.NotifyRowTapped(n - 1); });
                case "tap":
                    return Tocar(resto);
                case "back":
                    return Atras();
                case "menu":
                    if (Application.Current.MainPage is not MasterDetailPage md) return "esta pantalla no tiene menú";
                    md.IsPresented = !md.IsPresented;
                    return null;
                case "wait":
                    BucleUI.Esperar(TimeSpan.FromSeconds(double.Parse(resto, System.Globalization.CultureInfo.InvariantCulture)));
                    return null;
                case "snap":
                    return Vista<SKCanvasView>(nombre, c =>
                    {
                        if (c.Imagen == null) c.InvalidateSurface();
                        using var png = c.Imagen.Encode(SKEncodedImageFormat.Png, 100);
                        File.WriteAllBytes(texto, png.ToArray());
                    });
                default:
                    return "orden desconocida: " + orden;
            }
        }

        string Atras()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0) PopupNavigation.Instance.PopAsync();
            else if (Application.Current.MainPage is MasterDetailPage md && md.IsPresented) md.IsPresented = false;
            else
            {
                var pagina = Xamarin.Forms.Pantalla.PaginaActual;
                // With no page left to pop, this only reports it; on a phone, back at that point
                // would close the activity.
                if (pagina?.Parent is NavigationPage nav && nav.Pila.Count > 1) pagina.Navigation.PopAsync();
                else return "no hay página anterior";
            }
            return null;
        }

        string Tocar(string nombre)
        {
            var vista = Visibles(Superficie()).FirstOrDefault(v => Nombre(v) == nombre || (v as Button)?.Text == nombre)
                ?? Visibles(Superficie()).FirstOrDefault(v => v is View conGesto && conGesto.GestureRecognizers.Count > 0 && Textos(v).Contains(nombre));
            if (vista == null) return "no se ve " + nombre;
            if (!Activa(vista)) return nombre + " está desactivado";
            switch (vista)
            {
                case Button b: b.SendClicked(); break;
                case ImageButton ib: ib.SendClicked(); break;
                case View v when v.GestureRecognizers.Count > 0:
                    // Only tap recognizers are fired: there is no command for the swipes, pans or
                    // pinches a phone's touch screen also sends.
                    foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>()) g.SendTapped(v);
                    break;
                default: vista.Focus(); break;
            }
            return null;
        }

        string Vista<T>(string nombre, Action<T> gesto) where T : VisualElement
        {
            var vista = Visibles(Superficie()).OfType<T>().FirstOrDefault(v => Nombre(v) == nombre);
            if (vista == null) return "no se ve " + nombre;
            if (!Activa(vista)) return nombre + " está desactivado";
            gesto(vista);
            return null;
        }

        static bool Activa(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsEnabled) return false;
            return true;
        }

        static Page Superficie() => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Xamarin.Forms.Pantalla.PaginaActual;

        // x:Name, or the page's field that holds the view (the pages built in code have no XAML names).
        static string Nombre(Element vista)
        {
            if (!string.IsNullOrEmpty(vista.StyleId)) return vista.StyleId;
            var pagina = Superficie();
            for (var t = pagina?.GetType(); t != null && t != typeof(Page); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (ReferenceEquals(f.GetValue(pagina), vista)) return f.Name;
            return null;
        }

        static IEnumerable<VisualElement> Visibles(Element e)
        {
            if (e is VisualElement v)
            {
                if (!v.IsVisible) yield break;
                yield return v;
            }
            if (e is ListView) yield break;
            foreach (var hijo in Hijos(e))
                foreach (var d in Visibles(hijo)) yield return d;
        }

        static IEnumerable<Element> Hijos(Element e) => e switch
        {
            Layout<View> l => l.Children,
            ContentView c => new[] { c.Content },
            ContentPage p => new[] { p.Content },
            ViewCell c => new[] { c.View },
            _ => Array.Empty<Element>()
        };

        static IEnumerable<string> Textos(Element e) => Visibles(e).Select(v => (v as Label)?.Text).Where(t => t != null);

        static string Limpio(string texto) => texto == null ? "" : new string(texto.Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).Trim();

        public string Pantalla()
        {
            var salida = new System.Text.StringBuilder();
            var pagina = Xamarin.Forms.Pantalla.PaginaActual;
            if (pagina != null) Pintar(salida, pagina);
            foreach (var popup in PopupNavigation.Instance.PopupStack) { salida.AppendLine("---- ventana emergente ----"); Pintar(salida, popup); }
            foreach (var alerta in Xamarin.Forms.Pantalla.Alertas.Take(1))
                salida.AppendLine("** ALERTA: " + alerta.Titulo + " | " + alerta.Mensaje + " | " + string.Join(" ", new[] { alerta.Aceptar, alerta.Cancelar }.Where(b => b != null).Select(b => "[" + b + "]")));
            // A notification posted again with its id shows again, updated.
            foreach (var n in Android.App.NotificationManager.FromContext(Android.App.Application.Context).Publicadas.Where(notificacionesVistas.Add))
                salida.AppendLine("!! NOTIFICACIÓN: " + n.Title + " | " + n.Text);
            foreach (var e in BucleUI.Errores.Skip(erroresVistos)) salida.AppendLine("!! ERROR: " + e.Message);
            erroresVistos = BucleUI.Errores.Count;
            return salida.ToString();
        }

        static void Pintar(System.Text.StringBuilder salida, Page pagina)
        {
            salida.AppendLine("==== " + (pagina.Title ?? pagina.GetType().Name) + " ====");
            foreach (var v in Visibles(pagina))
            {
                var nombre = Nombre(v);
                var etiqueta = nombre != null ? "[" + nombre + "] " : "";
                var inactiva = Activa(v) ? "" : " (desactivado)";
                switch (v)
                {
                    case Label l when !string.IsNullOrEmpty(Limpio(l.Text)): salida.AppendLine(etiqueta + Limpio(l.Text)); break;
                    case Button b: salida.AppendLine(etiqueta + "(" + b.Text + ")" + inactiva); break;
                    case ImageButton ib: salida.AppendLine(etiqueta + "(imagen " + ib.Source + ")" + inactiva); break;
                    case Entry e:
                        var valor = string.IsNullOrEmpty(e.Text) ? "<" + e.Placeholder + ">" : e.IsPassword ? new string('*', e.Text.Length) : e.Text;
                        salida.AppendLine(etiqueta + "___ " + valor + " ___" + inactiva); break;
                    case Picker p:
                        salida.AppendLine(etiqueta + "[" + (p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : p.Title) + " v] {" + string.Join(" | ", p.Items) + "}" + inactiva); break;
                    case Switch s: salida.AppendLine(etiqueta + (s.IsToggled ? "[x]" : "[ ]") + inactiva); break;
                    case ListView lista:
                        salida.AppendLine(etiqueta + "lista de " + lista.Elementos.Count + ":");
                        for (int i = 0; i < lista.Elementos.Count; i++) salida.AppendLine("  " + (i + 1) + ". " + Fila(lista.CrearCelda(lista.Elementos[i])));
                        break;
                    case SKCanvasView c: salida.AppendLine(etiqueta + (c.Imagen != null ? "(dibujo " + c.Imagen.Width + "x" + c.Imagen.Height + ")" : "(sin dibujo)")); break;
                    case WebView w: salida.AppendLine(etiqueta + "(web " + w.Source + ")"); break;
                    case Image i when nombre != null: salida.AppendLine(etiqueta + "(imagen " + i.Source + ")"); break;
                    case AbsoluteLayout a when nombre == "ProcessingIndicator": salida.AppendLine("(procesando...)"); break;
                }
            }
        }

        static string Fila(Cell celda) => celda switch
        {
            TextCell t => Limpio(t.Text) + (string.IsNullOrEmpty(t.Detail) ? "" : " / " + Limpio(t.Detail)),
            ViewCell v => string.Join(" ", Textos(v.View).Select(Limpio).Where(t => t != "")),
            _ => ""
        };
    }
}
