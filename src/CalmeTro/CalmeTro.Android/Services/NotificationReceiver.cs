/*
 * Handles the broadcast that AlarmSeter schedules. It reads the id, title and message extras and
 * shows them as a notification. Tapping that notification reopens MainActivity.
 */
using Android.Content;
using Android.App;

namespace CalmeTro.Droid.Services
{
    [BroadcastReceiver]
    class NotificationReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            //Create notification using Notification builder class
            int id = intent.GetIntExtra("id", 0);
            string message = intent.GetStringExtra("message");
            string title = intent.GetStringExtra("title");
            Intent notificationIntent = new Intent(context, typeof(MainActivity));
            // NewTask is required when starting an activity from a receiver context; ClearTask
            // makes MainActivity start in a fresh task.
            notificationIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, notificationIntent, PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
            Notification.Builder builder = new Notification.Builder(context).SetContentTitle(title).SetContentText(message).SetSmallIcon(Resource.Drawable.logo_simbolo).SetDefaults(NotificationDefaults.All);
            // SetDefaults replaces rather than adds, so this overrides the All value set above,
            // leaving only sound and vibration.
            builder.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate);
            builder.SetSound(Android.Media.RingtoneManager.GetActualDefaultRingtoneUri(context, Android.Media.RingtoneType.Notification));
            builder.SetContentIntent(pendingIntent);
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                // From Android 8 a notification must name a channel; recreating an existing
                // channel changes nothing, so doing it on each broadcast is harmless.
                NotificationManager.FromContext(context).CreateNotificationChannel(new NotificationChannel("tiempo_estacionamiento", "Tiempo de estacionamiento", NotificationImportance.High));
                builder.SetChannelId("tiempo_estacionamiento");
            }
            Notification notification = builder.Build();

            //Show notification using NotificationManager
            NotificationManager notificationManager = NotificationManager.FromContext(context);
            // The alarm's id is the notification id, so a repeated id replaces the shown
            // notification; a missing extra gives 0.
            notificationManager.Notify(id, notification);
        }
    }
}
