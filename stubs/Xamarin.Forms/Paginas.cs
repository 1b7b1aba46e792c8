// Stand-in for Xamarin.Forms (not served here): application, pages, navigation, alerts and the screen
// state a platform keeps (the page on view, alerts waiting for an answer).
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    /// <summary>
    /// Pages form a tree through Adoptar and Hijos, and setting MainPage, pushing, popping or
    /// changing a drawer page calls Pantalla.ActualizarVisible, which walks to the leaf page on
    /// view and sends disappearing to the old leaf and appearing to the new one. Alerts can be made
    /// only on the BucleUI thread; each waits in Pantalla.Alertas until Responder removes it and
    /// completes its task, true only for the accept button.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
    }

    public class Page : VisualElement
    {
        public string Title { get; set; }
        public Thickness Padding { get; set; }
        public INavigation Navigation => new Navegacion(this);

        public Task DisplayAlert(string title, string message, string cancel) => Pantalla.Mostrar(this, title, message, null, cancel);
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Pantalla.Mostrar(this, title, message, accept, cancel);

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        internal void SendAppearing() => OnAppearing();
        internal void SendDisappearing() => OnDisappearing();
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        View contenido;
        public View Content { get => contenido; set { contenido = value; Adoptar(value); } }
        internal override IEnumerable<Element> Hijos => new Element[] { contenido };
    }

    public class NavigationPage : Page
    {
        readonly List<Page> pila = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Apilar(root); }

        public Color BarBackgroundColor { get; set; }
        public Color BarTextColor { get; set; }
        public Page CurrentPage => pila.LastOrDefault();
        public IReadOnlyList<Page> Pila => pila;
        internal override IEnumerable<Element> Hijos => pila;

        internal void Apilar(Page page)
        {
            pila.Add(page);
            Adoptar(page);
            Pantalla.ActualizarVisible();
        }

        internal Page Desapilar()
        {
            if (pila.Count < 2) return null;
            var page = pila[^1];
            pila.RemoveAt(pila.Count - 1);
            Pantalla.ActualizarVisible();
            return page;
        }
    }

    public class MasterDetailPage : Page
    {
        Page master, detail;
        bool presentado;

        public Page Master { get => master; set { master = value; Adoptar(value); Pantalla.ActualizarVisible(); } }
        public Page Detail { get => detail; set { detail = value; Adoptar(value); Pantalla.ActualizarVisible(); } }
        public bool IsPresented { get => presentado; set { presentado = value; Pantalla.ActualizarVisible(); } }
        internal override IEnumerable<Element> Hijos => new Element[] { master, detail };
    }

    // A page's navigation goes through the NavigationPage that holds it; outside one, pushing throws as on Android.
    sealed class Navegacion : INavigation
    {
        readonly Page pagina;
        internal Navegacion(Page pagina) { this.pagina = pagina; }

        NavigationPage Contenedor()
        {
            for (Element e = pagina; e != null; e = e.Parent)
                if (e is NavigationPage nav) return nav;
            throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }

        /// <summary>
        /// Outside a NavigationPage this throws, where Forms' navigation proxy gives back a stack
        /// list without throwing.
        /// </summary>
        public IReadOnlyList<Page> NavigationStack => Contenedor().Pila;
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) { Contenedor().Apilar(page); return Task.CompletedTask; }
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Task.FromResult(Contenedor().Desapilar());
    }

    public class ResourceDictionary : Dictionary<string, object> { }

    public class Application : Element
    {
        Page principal;

        public Application() { Current = this; }

        public static Application Current { get; set; }
        /// <summary>
        /// Here Properties is only an in-memory dictionary held by this Application instance, so
        /// nothing in it outlives a new Application, unlike Forms, which saves these values on the
        /// device and loads them again on the next start.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public Page MainPage
        {
            get => principal;
            set { principal = value; Adoptar(value); Pantalla.ActualizarVisible(); }
        }

        internal override IEnumerable<Element> Hijos => new Element[] { principal };
    }

    public sealed class Alerta
    {
        internal readonly TaskCompletionSource<bool> Respuesta = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        public Page Pagina { get; internal set; }
        public string Titulo { get; internal set; }
        public string Mensaje { get; internal set; }
        public string Aceptar { get; internal set; }
        public string Cancelar { get; internal set; }

        public void Responder(string boton)
        {
            Pantalla.Alertas.Remove(this);
            Respuesta.SetResult(boton == Aceptar);
        }
    }

    // What the platform shows: the application's page on view (the leaf of its navigation, or the menu drawer
    // over it), the popups over it and the alerts waiting for an answer, first on top.
    public static class Pantalla
    {
        static Page aparecida;

        public static List<Alerta> Alertas { get; } = new List<Alerta>();
        public static Page PaginaActual => Hoja(Application.Current?.MainPage, true);

        internal static Task<bool> Mostrar(Page pagina, string titulo, string mensaje, string aceptar, string cancelar)
        {
            if (!BucleUI.EnHiloUI)   // as Android, whose dialogs need the main thread's looper
                throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()");
            var alerta = new Alerta { Pagina = pagina, Titulo = titulo, Mensaje = mensaje, Aceptar = aceptar, Cancelar = cancelar };
            Alertas.Add(alerta);
            return alerta.Respuesta.Task;
        }

        static Page Hoja(Page pagina, bool conMenu) => pagina switch
        {
            NavigationPage nav => Hoja(nav.CurrentPage, conMenu),
            MasterDetailPage md => Hoja(conMenu && md.IsPresented ? md.Master : md.Detail, conMenu),
            _ => pagina
        };

        // The drawer opens over the detail page, which stays appeared.
        internal static void ActualizarVisible()
        {
            var nueva = Hoja(Application.Current?.MainPage, false);
            if (ReferenceEquals(nueva, aparecida)) return;
            var anterior = aparecida;
            aparecida = nueva;
            anterior?.SendDisappearing();
            nueva?.SendAppearing();
        }

        internal static void Reiniciar()
        {
            Alertas.Clear();
            aparecida = null;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public Type Implementor { get; }
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
    }

    // Finds the implementation registered with [assembly: Dependency] in the loaded assemblies; one instance each.
    public static class DependencyService
    {
        static readonly Dictionary<Type, object> instancias = new Dictionary<Type, object>();

        public static T Get<T>() where T : class
        {
            var tipo = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetCustomAttributes(typeof(DependencyAttribute), false).Cast<DependencyAttribute>())
                .Select(d => d.Implementor).FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
            if (tipo == null) return null;
            lock (instancias)
            {
                if (!instancias.TryGetValue(tipo, out var instancia)) instancias[tipo] = instancia = Activator.CreateInstance(tipo);
                return (T)instancia;
            }
        }
    }

    // Nothing in the app subscribes, so a message sent reaches nobody, as it would in Forms.
    public static class MessagingCenter
    {
        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class { }
    }

    public static class Device
    {
        public static void BeginInvokeOnMainThread(Action action) => BucleUI.Encolar(action);
        public static void StartTimer(TimeSpan interval, Func<bool> callback) => BucleUI.Temporizador(interval, callback);

        public static double GetNamedSize(NamedSize size, Type targetElementType) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            _ => 14
        };
    }
}
