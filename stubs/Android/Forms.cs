// Stands in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity) and the Android
// part of Rg.Plugins.Popup (Popup.Init), which cannot be had here.
namespace Xamarin.Forms
{
    public static class Forms
    {
        // Nothing to set up: the stand-in's views need no platform renderers.
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        // The Forms application this activity hosts: the running one.
        public global::Xamarin.Forms.Application Application { get; private set; }

        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            global::Xamarin.Forms.Application.Current = Application = application;
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(global::Android.Content.Context context) { }
    }
}
