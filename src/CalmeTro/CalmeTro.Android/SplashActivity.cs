/*
 * Launcher activity that shows the splash theme and immediately opens MainActivity. Because of
 * NoHistory, pressing Back from MainActivity skips the splash screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Xamarin.Forms.Platform.Android;

namespace CalmeTro.Droid
{
    [Activity(
        Theme = "@style/Theme.Splash",
        MainLauncher = true,
        NoHistory = true)]
    public class SplashActivity : Activity
    {
        private Felipecsl.GifImageViewLib.GifImageView gifImageView;
        private ProgressBar progressBar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            StartActivity(new Intent(this, typeof(MainActivity)));
        }
    }
}
