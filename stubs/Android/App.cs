// Stands in for the Android SDK (Mono.Android), which cannot be had here: activities, services,
// pending intents, the alarm manager that delivers due alarms to their receivers, notifications
// kept where the phone stand-in shows them, and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        // The activity last started: the one on screen.
        public static Activity Current { get; internal set; }
        public Intent Intent { get; internal set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }

        // What the launcher does: starts the activity marked MainLauncher in the assembly.
        public static Activity Launch(Assembly assembly)
        {
            var type = assembly.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Application.Context.StartActivity(new Intent(Application.Context, type));
            return Current;
        }
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : Context
    {
        public abstract IBinder OnBind(Intent intent);
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    [Flags]
    public enum PendingIntentFlags { Mutable = 0x2000000, Immutable = 0x4000000, UpdateCurrent = 0x8000000, CancelCurrent = 0x10000000 }

    public class PendingIntent
    {
        readonly bool broadcast;
        PendingIntent(Context context, int requestCode, Intent intent, bool broadcast)
        {
            Context = context; RequestCode = requestCode; Intent = intent; this.broadcast = broadcast;
        }
        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }

        /// <summary>
        /// The flags argument is ignored: each call makes a new pending intent holding the intent
        /// passed in. Android uses the flags to decide whether an existing matching pending intent
        /// is reused, updated or cancelled, and with no flag it keeps the extras of the first one.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, true);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, false);

        // Two pending intents are the same one when their kind, request code and target match.
        internal bool SameAs(PendingIntent other) => broadcast == other.broadcast && RequestCode == other.RequestCode && Intent.Component == other.Intent.Component;

        // Broadcast: creates the receiver of the intent's type and calls OnReceive; activity: starts it.
        public void Send()
        {
            // OnReceive runs at once on the caller's thread, while Android delivers the broadcast
            // of a sent pending intent asynchronously on the app's main thread.
            if (broadcast)
                ((BroadcastReceiver)Activator.CreateInstance(Intent.Component, true)).OnReceive(Application.Context, Intent);
            else
                Application.Context.StartActivity(Intent);
        }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public class AlarmManager
    {
        public class Alarm
        {
            public AlarmType Type { get; internal set; }
            public long TriggerAtMillis { get; internal set; }
            public PendingIntent Operation { get; internal set; }
            public bool IsDue => TriggerAtMillis <= (Type >= AlarmType.ElapsedRealtimeWakeup
                ? SystemClock.ElapsedRealtime() : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        /// <summary>
        /// Alarms fire only when EntregarPendientes is called, and then at their exact time.
        /// Android delivers them by itself and, from API 19 on, treats Set as inexact and may delay
        /// them.
        /// </summary>
        readonly List<Alarm> alarms = new List<Alarm>();
        internal AlarmManager() { }

        // Setting an alarm for the same pending intent replaces the earlier one, as on Android.
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.SameAs(operation));
                alarms.Add(new Alarm { Type = type, TriggerAtMillis = triggerAtMillis, Operation = operation });
            }
        }

        // Delivers every alarm whose time has come to its receiver; returns how many.
        public int EntregarPendientes()
        {
            List<Alarm> due;
            lock (alarms)
            {
                due = alarms.Where(a => a.IsDue).OrderBy(a => a.TriggerAtMillis).ToList();
                alarms.RemoveAll(due.Contains);
            }
            foreach (var alarm in due)
                alarm.Operation.Send();
            return due.Count;
        }
    }

    [Flags]
    public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }

    public class Notification
    {
        public int Id { get; internal set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public int SmallIcon { get; private set; }
        public string ChannelId { get; private set; }
        public NotificationDefaults Defaults { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            readonly Notification notification = new Notification();
            public Builder(Context context) { }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetDefaults(NotificationDefaults defaults) { notification.Defaults = defaults; return this; }
            public Builder SetSound(Android.Net.Uri sound) { notification.Sound = sound; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
            public Notification Build() => (Notification)notification.MemberwiseClone();
        }
    }

    public enum NotificationImportance { High = 4 }

    public class NotificationChannel
    {
        /// <summary>
        /// The name and importance are dropped and only the id is kept. Android keeps both and
        /// shows the name in the app's notification settings.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; }
        public string Id { get; }
    }

    public class NotificationManager
    {
        readonly HashSet<string> channels = new HashSet<string>();
        internal NotificationManager() { }

        public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels.Add(channel.Id); }

        // The notifications on show, oldest first; posting again with an Id replaces that one.
        public List<Notification> Publicadas { get; } = new List<Notification>();

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

        // From Android 8 (O) on, a notification without a created channel is dropped.
        public void Notify(int id, Notification notification)
        {
            lock (channels)
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O && !channels.Contains(notification.ChannelId))
                    return;
            notification.Id = id;
            lock (Publicadas)
            {
                Publicadas.RemoveAll(n => n.Id == id);
                Publicadas.Add(notification);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute { }
}
