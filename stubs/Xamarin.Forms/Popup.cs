// Stand-in for Rg.Plugins.Popup (not served here): popup pages shown over the app's page, on a stack.
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage { }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        sealed class Pila : IPopupNavigation
        {
            internal readonly List<PopupPage> Paginas = new List<PopupPage>();
            public IReadOnlyList<PopupPage> PopupStack => Paginas;

            /// <summary>
            /// The animate flag is ignored and the task is already complete, unlike the library,
            /// whose push and pop run the platform transition.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                page.Parent = Application.Current;
                Paginas.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                if (Paginas.Count == 0) throw new IndexOutOfRangeException("No Page in PopupStack");
                var page = Paginas[^1];
                Paginas.RemoveAt(Paginas.Count - 1);
                page.SendDisappearing();
                return Task.CompletedTask;
            }
        }

        static readonly Pila pila = new Pila();
        public static IPopupNavigation Instance => pila;

        [Obsolete("Use PopupNavigation.Instance.PushAsync")]
        public static Task PushAsync(PopupPage page, bool animate = true) => pila.PushAsync(page, animate);

        internal static void Reiniciar() => pila.Paginas.Clear();
    }
}
