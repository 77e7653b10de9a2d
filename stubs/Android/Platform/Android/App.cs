// Stands in for Android.App (Mono.Android): the activity attribute and Activity with the members 001 calls.
// Launch plays the system: it creates an activity and runs its OnCreate on the main loop.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        readonly List<View> _views = new List<View>();

        /// <summary>The activities started so far, oldest first (NoHistory ones leave when the next starts).</summary>
        public static List<Activity> BackStack { get; } = new List<Activity>();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public View FindViewById(int id)
        {
            return _views.Find(v => v.Id == id);
        }

        internal void AddView(View view)
        {
            _views.Add(view);
        }

        /// <summary>The system side of starting an activity: create it and run OnCreate.</summary>
        public static Activity Launch(Type type, Bundle savedInstanceState)
        {
            var top = BackStack.Count > 0 ? BackStack[BackStack.Count - 1] : null;
            var attr = top == null ? null : (ActivityAttribute)Attribute.GetCustomAttribute(top.GetType(), typeof(ActivityAttribute));
            if (attr != null && attr.NoHistory)
                BackStack.Remove(top);
            var activity = (Activity)Activator.CreateInstance(type);
            BackStack.Add(activity);
            activity.OnCreate(savedInstanceState);
            return activity;
        }

        internal override void StartActivityCore(Type type)
        {
            // Android starts the new activity after the current callback returns.
            var loop = SynchronizationContext.Current;
            if (loop == null)
                Launch(type, null);
            else
                loop.Post(_ => Launch(type, null), null);
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}
