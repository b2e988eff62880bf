// Stand-in for Mono.Android: only the members of the Android API that src/ calls. On a real
// Android build the Android SDK gives these types instead; here Device.cs plays Android's part.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Runtime
{
    // MainActivity imports this namespace; it calls none of its members.
    internal static class JNIEnv { }
}

namespace Android.Content
{
    public class Context { }

    public class Intent
    {
        internal readonly Type ActivityType;

        public Intent(Context context, Type type)
        {
            ActivityType = type;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Done = 6 }
}

namespace Android.Views
{
    public class View
    {
        internal int Id;
        internal string Name;

        public event EventHandler Click;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; } = "";

        public event EventHandler<EditorActionEventArgs> EditorAction;

        internal void OnEditorAction(ImeAction actionId) => EditorAction?.Invoke(this, new EditorActionEventArgs { ActionId = actionId });

        public class EditorActionEventArgs : EventArgs
        {
            public ImeAction ActionId { get; set; }
        }
    }

    public class EditText : TextView { }

    public class Button : TextView { }

    public class DatePicker : View
    {
        // Month runs 0 to 11, as on Android.
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }

    public enum ToastLength { Short }

    public class Toast
    {
        private string _text;

        /// <summary>
        /// MakeText ignores context and duration, and Show writes the text to the console, where
        /// Android shows a toast on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };

        public void Show() => Console.WriteLine("Toast: " + _text);
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        internal List<View> Views = new List<View>();
        internal string Label;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        internal void Create() => OnCreate(null);

        public void SetContentView(int layoutResID) => Views = Device.Inflate(layoutResID);

        public T FindViewById<T>(int id) where T : View => (T)Views.Find(view => view.Id == id);

        public void StartActivity(Intent intent) => Device.Start(intent.ActivityType);

        /// <summary>
        /// Finish drops the activity from the device list at once, without the callbacks Android
        /// runs.
        /// </summary>
        public void Finish() => Device.Activities.Remove(this);
    }

    public class AlertDialog
    {
        public class Builder
        {
            internal string Title, Message, Button;
            internal EventHandler Handler;

            public Builder(Context context) { }

            public Builder SetTitle(string title) { Title = title; return this; }

            public Builder SetMessage(string message) { Message = message; return this; }

            public Builder SetPositiveButton(string text, EventHandler handler) { Button = text; Handler = handler; return this; }

            /// <summary>
            /// Show returns nothing and only records the builder, where Android's Show displays and
            /// returns an AlertDialog.
            /// </summary>
            public void Show() => Device.Dialog = this;
        }
    }
}
