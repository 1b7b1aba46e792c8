// Stands in for the Android SDK (Mono.Android), which cannot be had here: Context, Intent,
// BroadcastReceiver, Bundle, Build.VERSION, SystemClock, the runtime helpers, ringtones, Uri and the views the head names.
using System;
using System.Collections.Generic;
using Android.App;

namespace Android.Content
{
    public class Context
    {
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        static readonly AlarmManager alarmManager = new AlarmManager();
        static readonly NotificationManager notificationManager = new NotificationManager();

        public object GetSystemService(string name) => name switch
        {
            AlarmService => alarmManager,
            NotificationService => notificationManager,
            _ => null
        };

        // As Android does: creates the activity of the intent's type and calls its OnCreate.
        public void StartActivity(Intent intent)
        {
            // Intent flags are ignored here. On Android, ClearTask with NewTask first removes the
            // activities already in the task.
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.Intent = intent;
            Activity.Current = activity;
            activity.OnCreate(null);
        }
    }

    [Flags]
    public enum ActivityFlags { ClearTask = 0x8000, NewTask = 0x10000000 }

    public class Intent
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        public Intent(Context packageContext, Type type) { Component = type; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Intent PutExtra(string name, int value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public string GetStringExtra(string name) => extras.TryGetValue(name, out var v) ? v as string : null;
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.OS
{
    public class Bundle { }

    public interface IBinder { }

    public enum BuildVersionCodes { O = 26 }

    public static class Build
    {
        // The phone stand-in runs Android 8 (O), the first that needs notification channels.
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }

    public static class SystemClock
    {
        // Milliseconds since the process started, monotonic.
        static readonly long start = System.Diagnostics.Stopwatch.GetTimestamp() - (long)((DateTime.Now
            - System.Diagnostics.Process.GetCurrentProcess().StartTime).TotalSeconds * System.Diagnostics.Stopwatch.Frequency);
        public static long ElapsedRealtime() => (long)System.Diagnostics.Stopwatch.GetElapsedTime(start).TotalMilliseconds;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Android rewrites the ids of referenced libraries here; this head's ids are all its own.
        public static void UpdateIdValues() { }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this object instance) where TResult : class => (TResult)instance;
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string uri;
        Uri(string uri) { this.uri = uri; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => uri;
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }

    public static class RingtoneManager
    {
        /// <summary>
        /// This stub always gives the settings alias. On Android this returns the sound actually
        /// chosen, or null when none is set.
        /// </summary>
        public static Android.Net.Uri GetActualDefaultRingtoneUri(Android.Content.Context context, RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + type switch
            {
                RingtoneType.Notification => "notification_sound",
                RingtoneType.Alarm => "alarm_alert",
                _ => "ringtone"
            });
    }
}

namespace Android.Views
{
    public class View { }
}

namespace Android.Widget
{
    public class ProgressBar : Android.Views.View { }
}

// Stands in for Felipecsl's GifImageView (Felipecsl.GifImageViewLib), which cannot be had here.
namespace Felipecsl.GifImageViewLib
{
    public class GifImageView : Android.Views.View { }
}
