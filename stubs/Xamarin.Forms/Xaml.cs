// Stand-in for Xamarin.Forms.Xaml (not served here): builds a page from its embedded XAML at run time:
// elements, attributes, property elements, attached properties, {Binding}, {StaticResource}, event
// handlers of the page and x:Name, as Forms' XAML loader does.
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Builds a page's object tree by reflection. LoadFromXaml reads the calling type's embedded
    /// .xaml and hands the root to Llenar. Llenar applies each attribute through Asignar and turns
    /// each child element into an object through Construir and Tipo, storing it with Poner.
    /// Attribute text is converted through Valor and DesdeTexto, and names from x:Name are kept in
    /// the root element's Nombres dictionary.
    /// </summary>
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    // The app's partial pages carry it on more than one piece.
    [AttributeUsage(AttributeTargets.All)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; }
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
    }

    public static class Extensions
    {
        const string Forms = "http://xamarin.com/schemas/2014/forms";
        const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const BindingFlags Instancia = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var ensamblado = callingType.Assembly;
            // Picks the first manifest resource named after the type, unlike Forms, which finds a
            // page's XAML through the assembly's XamlResourceId attributes.
            var recurso = ensamblado.GetManifestResourceNames().First(n => n == callingType.FullName + ".xaml" || n.EndsWith("." + callingType.Name + ".xaml"));
            using var flujo = ensamblado.GetManifestResourceStream(recurso);
            var raiz = XDocument.Load(flujo).Root;
            var elemento = (Element)(object)view;
            elemento.Nombres = new Dictionary<string, object>();
            Llenar(view, raiz, elemento);
            return view;
        }

        static object Construir(XElement xml, Element raiz)
        {
            if (xml.Name.NamespaceName == X) return Convert.ChangeType(xml.Value, Type.GetType("System." + xml.Name.LocalName));
            if (xml.Name.LocalName == "DataTemplate")
            {
                var contenido = xml.Elements().Single();
                return new DataTemplate(() => Construir(contenido, raiz));
            }
            var objeto = Activator.CreateInstance(Tipo(xml.Name));
            Llenar(objeto, xml, raiz);
            return objeto;
        }

        static Type Tipo(XName nombre)
        {
            var completo = nombre.NamespaceName == Forms ? "Xamarin.Forms." + nombre.LocalName
                : nombre.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] + "." + nombre.LocalName;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(completo)).First(t => t != null);
        }

        static void Llenar(object objeto, XElement xml, Element raiz)
        {
            foreach (var atributo in xml.Attributes())
            {
                if (atributo.IsNamespaceDeclaration || atributo.Name == XName.Get("Class", X)) continue;
                if (atributo.Name == XName.Get("Name", X))
                {
                    raiz.Nombres[atributo.Value] = objeto;
                    if (objeto is Element nombrado) nombrado.StyleId = atributo.Value;
                    continue;
                }
                Asignar(objeto, atributo.Name.LocalName, atributo.Value, raiz);
            }
            foreach (var hijo in xml.Elements())
            {
                var punto = hijo.Name.LocalName.IndexOf('.');
                if (punto > 0)
                {
                    var propiedad = objeto.GetType().GetProperty(hijo.Name.LocalName.Substring(punto + 1));
                    foreach (var valor in hijo.Elements().Select(e => Construir(e, raiz)))
                        Poner(objeto, propiedad, valor);
                }
                else
                {
                    var contenido = objeto.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
                    Poner(objeto, objeto.GetType().GetProperty(contenido.Name), Construir(hijo, raiz));
                }
            }
        }

        // A collection property takes each value; any other is set to it.
        static void Poner(object objeto, PropertyInfo propiedad, object valor)
        {
            if (propiedad.CanWrite && propiedad.PropertyType.IsInstanceOfType(valor)) propiedad.SetValue(objeto, valor);
            else
            {
                var coleccion = propiedad.GetValue(objeto);
                coleccion.GetType().GetMethod("Add").Invoke(coleccion, new[] { valor });
            }
        }

        static void Asignar(object objeto, string nombre, string texto, Element raiz)
        {
            var tipo = objeto.GetType();
            var punto = nombre.IndexOf('.');
            if (punto > 0)
            {
                var dueño = Tipo(XName.Get(nombre.Substring(0, punto), Forms));
                var metodo = dueño.GetMethod("Set" + nombre.Substring(punto + 1), BindingFlags.Public | BindingFlags.Static);
                metodo.Invoke(null, new[] { objeto, Valor(texto, metodo.GetParameters()[1].ParameterType) });
                return;
            }
            var evento = tipo.GetEvent(nombre);
            if (evento != null)
            {
                MethodInfo manejador = null;
                for (var t = raiz.GetType(); manejador == null && t != null; t = t.BaseType)
                    manejador = t.GetMethod(texto, Instancia | BindingFlags.DeclaredOnly);
                evento.AddEventHandler(objeto, Delegate.CreateDelegate(evento.EventHandlerType, raiz, manejador));
                return;
            }
            // Only a path and an optional StringFormat are recognized. A {Binding} with Mode,
            // Converter, Source or other options fails this match and falls through to ordinary
            // value conversion, unlike Forms' Binding markup extension, which accepts those
            // options.
            var enlace = Regex.Match(texto, @"^\{Binding\s*([^,}\s]*)\s*(?:,\s*StringFormat=(.*))?\}$");
            if (enlace.Success)
            {
                var propiedadEnlazable = (BindableProperty)tipo.GetField(nombre + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
                var formato = enlace.Groups[2].Success ? enlace.Groups[2].Value.Trim().Trim('\'') : null;
                ((BindableObject)objeto).SetBinding(propiedadEnlazable, new Binding(enlace.Groups[1].Value, stringFormat: formato));
                return;
            }
            var propiedad = tipo.GetProperty(nombre);
            var recurso = Regex.Match(texto, @"^\{StaticResource\s+(\S+)\}$");
            propiedad.SetValue(objeto, recurso.Success ? Application.Current.Resources[recurso.Groups[1].Value] : Valor(texto, propiedad.PropertyType));
        }

        static object Valor(string texto, Type tipo) => tipo == typeof(string) || tipo == typeof(object) ? texto : DesdeTexto(texto, tipo);

        // What Forms' type converters do with the text of an attribute (a number is a size, not a NamedSize).
        internal static object DesdeTexto(string texto, Type tipo)
        {
            if (tipo.IsEnum) return Enum.Parse(tipo, texto, true);
            if (tipo == typeof(double) && !double.TryParse(texto, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && Enum.TryParse<NamedSize>(texto, out var tamaño)) return Device.GetNamedSize(tamaño, typeof(Label));
            var parse = tipo.GetMethod("Parse", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(string) });
            if (parse != null && !tipo.IsPrimitive) return parse.Invoke(null, new object[] { texto });
            var implicito = tipo.GetMethod("op_Implicit", new[] { typeof(string) });
            if (implicito != null) return implicito.Invoke(null, new object[] { texto });
            return Convert.ChangeType(texto, tipo, CultureInfo.InvariantCulture);
        }
    }
}
