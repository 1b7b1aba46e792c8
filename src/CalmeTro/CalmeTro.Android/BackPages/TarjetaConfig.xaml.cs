using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalmeTro.Clases;

namespace CalmeTro.BackPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TarjetaConfig : ContentPage
    {
        public TarjetaConfig()
        {
            InitializeComponent();
        }
    }
}
