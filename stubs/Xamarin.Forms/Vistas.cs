// Stand-in for Xamarin.Forms (not served here): the views, layouts and cells the pages build, each with
// the bindable properties and events they use, and the gestures a platform sends them (Send...).
using System.Collections;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    /// <summary>
    /// Views, layouts and cells that keep their property values and raise their events when the
    /// Send and Notify methods are called, but nothing here measures, lays out or draws a view.
    /// </summary>
    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Crear<bool>(nameof(IsVisible), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Crear<bool>(nameof(IsEnabled), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Crear<Color>(nameof(BackgroundColor), Color.Default);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        /// <summary>
        /// These size requests are plain properties here, while in Xamarin.Forms they are bindable
        /// properties, so here they cannot be bound or styled and raise no property-changed notice.
        /// </summary>
        public double HeightRequest { get; set; } = -1;
        public double WidthRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; } = -1;
        public bool IsFocused { get; private set; }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// This stub sets IsFocused and raises Focused at once, even when the view already has the
        /// focus, and always returns true. Xamarin.Forms returns true without an event when the
        /// view is already focused, and otherwise asks the platform for the focus.
        /// </summary>
        public bool Focus()
        {
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        // As on a phone, only a focused view loses the focus.
        public void Unfocus()
        {
            if (!IsFocused) return;
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }
    }

    public interface IGestureRecognizer { }

    public sealed class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; } = 1;
        public event EventHandler Tapped;
        public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    public class View : VisualElement
    {
        public View() { GestureRecognizers = new ListaHijos<IGestureRecognizer>(this); }

        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    public abstract class Layout : View
    {
        public Thickness Padding { get; set; }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() { Children = new ListaHijos<T>(this); }
        public IList<T> Children { get; }
        internal override IEnumerable<Element> Hijos => Children;
    }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class AbsoluteLayout : Layout<View>
    {
        /// <summary>
        /// The attached bounds and flags are only stored in Adjuntos; no layout pass in this stub
        /// reads them, whereas Xamarin.Forms positions the children with them. The same holds for
        /// the FlexLayout and Grid setters below.
        /// </summary>
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.Adjuntos["LayoutBounds"] = bounds;
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.Adjuntos["LayoutFlags"] = flags;
    }

    public class FlexLayout : Layout<View>
    {
        public FlexDirection Direction { get; set; }
        public FlexJustify JustifyContent { get; set; }
        public FlexAlignItems AlignItems { get; set; }
        public FlexAlignContent AlignContent { get; set; }
        public FlexWrap Wrap { get; set; }

        public static void SetShrink(BindableObject bindable, float value) => bindable.Adjuntos["Shrink"] = value;
        public static void SetBasis(BindableObject bindable, FlexBasis value) => bindable.Adjuntos["Basis"] = value;
    }

    public class Grid : Layout<View>
    {
        public IList<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public static void SetRow(BindableObject bindable, int value) => bindable.Adjuntos["Row"] = value;
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : Layout
    {
        View contenido;
        public View Content { get => contenido; set { contenido = value; Adoptar(value); } }
        internal override IEnumerable<Element> Hijos => new Element[] { contenido };
    }

    public class Frame : ContentView
    {
        public float CornerRadius { get; set; }
    }

    public class ScrollView : ContentView
    {
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Crear<string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Crear<Color>(nameof(TextColor), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get; set; } = 14;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        /// <summary>
        /// Only the size and the attributes are taken from the font; Xamarin.Forms also applies its
        /// family.
        /// </summary>
        public Font Font { set { FontSize = value.FontSize; FontAttributes = value.FontAttributes; } }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Crear<string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Crear<Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Crear<Color>(nameof(BorderColor), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public int CornerRadius { get; set; }
        public double FontSize { get; set; } = 14;
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        /// <summary>
        /// As on Label, the font's family is not applied here, unlike in Xamarin.Forms.
        /// </summary>
        public Font Font { set { FontSize = value.FontSize; FontAttributes = value.FontAttributes; } }
        public Thickness Padding { get; set; }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ImageButton : View
    {
        public ImageSource Source { get; set; }
        public Color BorderColor { get; set; }

        public event EventHandler Clicked;

        public void SendClicked()
        {
            if (IsEnabled) Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    public class Entry : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Crear<string>(nameof(Text), null,
            (b, anterior, nuevo) => ((Entry)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)anterior, (string)nuevo)));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Crear<Color>(nameof(TextColor), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string Placeholder { get; set; }
        public bool IsPassword { get; set; }
        public Keyboard Keyboard { get; set; }
        public double FontSize { get; set; } = 14;
        public string FontFamily { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;

        public void SendCompleted()
        {
            if (IsEnabled) Completed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Crear<bool>(nameof(IsToggled), false,
            (b, anterior, nuevo) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)nuevo)));

        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Crear<Color>(nameof(Color), Color.Default);

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public bool IsRunning { get; set; }
    }

    public class WebView : View
    {
        public WebViewSource Source { get; set; }
    }

    // A picker copies its ItemsSource into Items, and follows it only when it is an observable collection.
    public class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Crear<IList>(nameof(ItemsSource), null,
            (b, anterior, nuevo) => ((Picker)b).CambiarFuente((IList)anterior, (IList)nuevo));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Crear<int>(nameof(SelectedIndex), -1,
            (b, anterior, nuevo) => ((Picker)b).IndiceCambiado(), (b, v) => Math.Clamp((int)v, -1, ((Picker)b).Items.Count - 1));   // as Forms: kept within the items
        public static readonly BindableProperty TextColorProperty = BindableProperty.Crear<Color>(nameof(TextColor), Color.Default);

        public IList<string> Items { get; } = new List<string>();
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        object seleccionado;
        public object SelectedItem
        {
            get => seleccionado;
            set => SelectedIndex = ItemsSource != null ? ItemsSource.IndexOf(value) : Items.IndexOf(value?.ToString());
        }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string Title { get; set; }
        public string FontFamily { get; set; }
        public double FontSize { get; set; } = 14;

        public event EventHandler SelectedIndexChanged;

        void CambiarFuente(IList anterior, IList nueva)
        {
            if (anterior is INotifyCollectionChanged a) a.CollectionChanged -= FuenteCambiada;
            if (nueva is INotifyCollectionChanged n) n.CollectionChanged += FuenteCambiada;
            Vaciar();
        }

        void FuenteCambiada(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove) Recargar(); else Vaciar();
        }

        // Como Forms: una fuente nueva (o un Reset) vacía los Items primero, y eso deja la selección en -1.
        void Vaciar()
        {
            Items.Clear();
            if (SelectedIndex != -1) SelectedIndex = -1;
            Recargar();
        }

        void Recargar()
        {
            Items.Clear();
            if (ItemsSource != null) foreach (var item in ItemsSource) Items.Add(item?.ToString());
            var indice = Math.Clamp(SelectedIndex, -1, Items.Count - 1);
            if (indice == SelectedIndex) ActualizarSeleccion(); else SelectedIndex = indice;
        }

        void IndiceCambiado()
        {
            ActualizarSeleccion();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void ActualizarSeleccion()
        {
            var i = SelectedIndex;
            seleccionado = i < 0 || i >= Items.Count ? null : ItemsSource != null ? ItemsSource[i] : Items[i];
        }
    }

    public class Cell : Element { }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View vista;
        public View View { get => vista; set { vista = value; Adoptar(value); } }
        internal override IEnumerable<Element> Hijos => new Element[] { vista };
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Crear<string>(nameof(Text));
        public static readonly BindableProperty DetailProperty = BindableProperty.Crear<string>(nameof(Detail));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Crear<Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty DetailColorProperty = BindableProperty.Crear<Color>(nameof(DetailColor), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color DetailColor { get => (Color)GetValue(DetailColorProperty); set => SetValue(DetailColorProperty, value); }
    }

    public class DataTemplate
    {
        readonly Func<object> crear;
        public DataTemplate(Func<object> loadTemplate) { crear = loadTemplate; }
        public object CreateContent() => crear();
    }

    // A list view keeps its items and follows an observable collection; each row is a cell of its template
    // with the item as binding context. Tapping a row selects it (ItemSelected), then ItemTapped.
    public class ListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Crear<IEnumerable>(nameof(ItemsSource), null,
            (b, anterior, nuevo) => ((ListView)b).CambiarFuente((IEnumerable)anterior, (IEnumerable)nuevo));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Crear<object>(nameof(SelectedItem), null,
            (b, anterior, nuevo) => ((ListView)b).ItemSelected?.Invoke(b, new SelectedItemChangedEventArgs(nuevo)));

        readonly List<object> elementos = new List<object>();

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public DataTemplate ItemTemplate { get; set; }
        public int RowHeight { get; set; } = -1;
        public bool HasUnevenRows { get; set; }
        public SeparatorVisibility SeparatorVisibility { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public IReadOnlyList<object> Elementos => elementos;

        void CambiarFuente(IEnumerable anterior, IEnumerable nueva)
        {
            if (anterior is INotifyCollectionChanged a) a.CollectionChanged -= FuenteCambiada;
            if (nueva is INotifyCollectionChanged n) n.CollectionChanged += FuenteCambiada;
            FuenteCambiada(null, null);
        }

        void FuenteCambiada(object sender, NotifyCollectionChangedEventArgs e)
        {
            elementos.Clear();
            if (ItemsSource != null) elementos.AddRange(ItemsSource.Cast<object>());
        }

        public Cell CrearCelda(object item)
        {
            var celda = ItemTemplate?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
            celda.Parent = this;
            celda.BindingContext = item;
            return celda;
        }

        public void NotifyRowTapped(int index)
        {
            if (!IsEnabled) return;
            var item = elementos[index];
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
        }
    }
}
