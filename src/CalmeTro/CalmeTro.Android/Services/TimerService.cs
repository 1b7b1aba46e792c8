/*
 * A started service that refuses binding and announces "RunningService" through MessagingCenter on
 * each start.
 */
namespace CalmeTro.Droid.Services
{
    using Android.App;
    using Android.Content;
    using Xamarin.Forms;

    [Service]
    public class TimerService : Service
    {
        public override Android.OS.IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            MessagingCenter.Send<object, string>(this, "RunningService", "Running");
            // Sticky asks Android to recreate the service if it is killed.
            return StartCommandResult.Sticky;
        }
    }
}
