/*
 * Android startup activity. On creation it initializes the popup library and then Xamarin.Forms,
 * and loads the shared App, whose constructor picks the first page. The assembly attribute
 * registers AlarmSeter with the Forms DependencyService.
 */
using Android.App;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(CalmeTro.Droid.Services.AlarmSeter))]

namespace CalmeTro.Droid
{
    [Activity(Label = "CalmeTro")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
