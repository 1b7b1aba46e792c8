// Stand-in for Xamarin.Forms (not served here): bindable objects and properties, bindings, and the
// element tree through which the binding context flows down.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public string PropertyName { get; }
        public Type ReturnType { get; }
        public object DefaultValue { get; }
        internal Action<BindableObject, object, object> Cambio;
        internal Func<BindableObject, object, object> Ajuste;   // coerceValue: the value kept for the one set

        BindableProperty(string nombre, Type tipo, object porDefecto, Action<BindableObject, object, object> cambio, Func<BindableObject, object, object> ajuste)
        {
            PropertyName = nombre; ReturnType = tipo; DefaultValue = porDefecto; Cambio = cambio; Ajuste = ajuste;
        }

        internal static BindableProperty Crear<T>(string nombre, object porDefecto = null, Action<BindableObject, object, object> cambio = null,
            Func<BindableObject, object, object> ajuste = null)
            => new BindableProperty(nombre, typeof(T), porDefecto ?? (typeof(T).IsValueType ? default(T) : null), cambio, ajuste);
    }

    public abstract class BindingBase { }

    public sealed class Binding : BindingBase
    {
        public string Path { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }

        public Binding() { }
        /// <summary>
        /// This stub drops mode, converter and converterParameter, so a binding never converts or
        /// writes back, unlike Forms, where the converter is applied and TwoWay updates the source.
        /// </summary>
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; StringFormat = stringFormat; Source = source;
        }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        readonly Dictionary<BindableProperty, object> valores = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, Binding> enlaces = new Dictionary<BindableProperty, Binding>();
        internal readonly Dictionary<string, object> Adjuntos = new Dictionary<string, object>();
        object contexto;
        bool contextoPropio;

        public event PropertyChangedEventHandler PropertyChanged;

        public object BindingContext
        {
            get => contexto;
            set { contextoPropio = true; CambiarContexto(value); }
        }

        internal void HeredarContexto(object valor)
        {
            if (!contextoPropio) CambiarContexto(valor);
        }

        void CambiarContexto(object valor)
        {
            if (ReferenceEquals(contexto, valor)) return;
            contexto = valor;
            foreach (var par in enlaces.ToList()) Aplicar(par.Key, par.Value);
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() { }

        public object GetValue(BindableProperty property)
            => valores.TryGetValue(property, out var valor) ? valor : property.DefaultValue;

        public void SetValue(BindableProperty property, object value)
        {
            var anterior = GetValue(property);
            if (property.Ajuste != null) value = property.Ajuste(this, value);
            if (Equals(anterior, value)) return;
            valores[property] = value;
            property.Cambio?.Invoke(this, anterior, value);
            OnPropertyChanged(property.PropertyName);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            enlaces[targetProperty] = (Binding)binding;
            Aplicar(targetProperty, (Binding)binding);
        }

        // As Forms does, a path that the source lacks leaves the target as it is.
        void Aplicar(BindableProperty propiedad, Binding enlace)
        {
            // This runs only from SetBinding and on a context change, and Path is read as a single
            // property name. So in this stub a target never follows PropertyChanged on its source,
            // and a dotted path such as A.B leaves the target unchanged, unlike Forms, which
            // listens to the source and walks dotted paths.
            object valor = enlace.Source ?? contexto;
            if (valor == null) return;
            if (!string.IsNullOrEmpty(enlace.Path) && enlace.Path != ".")
            {
                var info = valor.GetType().GetProperty(enlace.Path, BindingFlags.Public | BindingFlags.Instance);
                if (info == null) return;
                valor = info.GetValue(valor);
            }
            if (enlace.StringFormat != null) valor = string.Format(enlace.StringFormat, valor);
            if (Conversor.Intentar(valor, propiedad.ReturnType, out var convertido)) SetValue(propiedad, convertido);
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
    }

    static class Conversor
    {
        internal static bool Intentar(object valor, Type tipo, out object resultado)
        {
            resultado = valor;
            if (valor == null || tipo.IsInstanceOfType(valor)) return valor != null || !tipo.IsValueType;
            if (tipo == typeof(string)) { resultado = valor.ToString(); return true; }
            try
            {
                resultado = valor is string texto ? Xaml.Extensions.DesdeTexto(texto, tipo) : System.Convert.ChangeType(valor, tipo);
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name) { Name = name; }
    }

    public class Element : BindableObject
    {
        Element padre;
        internal Dictionary<string, object> Nombres;

        public string StyleId { get; set; }

        public Element Parent
        {
            get => padre;
            set { padre = value; if (value != null) HeredarContexto(value.BindingContext); }
        }

        internal virtual IEnumerable<Element> Hijos => Enumerable.Empty<Element>();

        protected override void OnBindingContextChanged()
        {
            foreach (var hijo in Hijos) hijo?.HeredarContexto(BindingContext);
        }

        internal void Adoptar(Element hijo)
        {
            if (hijo != null) hijo.Parent = this;
        }

        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.Nombres != null && e.Nombres.TryGetValue(name, out var encontrado)) return encontrado;
            return null;
        }

        public T FindByName<T>(string name) => (T)FindByName(name);
    }

    // The children of a layout or the recognizers of a view: adding one gives it its parent.
    public sealed class ListaHijos<T> : Collection<T>
    {
        readonly Element dueño;
        internal ListaHijos(Element dueño) { this.dueño = dueño; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element elemento) dueño.Adoptar(elemento);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            if (item is Element elemento) dueño.Adoptar(elemento);
        }
    }
}
