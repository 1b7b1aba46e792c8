/*
 * Schedules a one-shot alarm that, TimeToSet milliseconds from now, broadcasts the id, title and
 * message to NotificationReceiver.
 */
namespace CalmeTro.Droid.Services
{
    using Android.App;
    using Android.Content;
    using Android.Runtime;
    using CalmeTro.ServicesDep;



      public class AlarmSeter : ITimerService
    {
        public void RunTimer(int Id, long TimeToSet, string Title, string Message)
        {
            //Call Alarm Manager
            Intent _intent = new Intent(Application.Context, typeof(NotificationReceiver));
            _intent.PutExtra("id", Id);
            _intent.PutExtra("title", Title);
            _intent.PutExtra("message", Message);

            // Id doubles as the request code, so calling again with the same Id replaces the
            // pending alarm and its extras.
            PendingIntent _pendingIntent = PendingIntent.GetBroadcast(Application.Context, Id, _intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            //Set Timer
            AlarmManager alarmManager = Application.Context.GetSystemService(Context.AlarmService).JavaCast<AlarmManager>();
            // Elapsed time since boot ignores clock changes; this non-wakeup type waits until the
            // device is awake.
            alarmManager.Set(AlarmType.ElapsedRealtime, Android.OS.SystemClock.ElapsedRealtime() + TimeToSet, _pendingIntent);
        }
    }
}
