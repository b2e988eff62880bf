// Stand-in for Mono.Android: the console device that plays Android's part. It starts the activity
// marked MainLauncher, builds each screen from src/Resources, prints it after every command, and
// reads one command a line: type ID TEXT, done ID, click ID, date ID YYYY-MM-DD, ok, quit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using _Microsoft.Android.Resource.Designer;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.App
{
    public sealed class Device : SynchronizationContext
    {
        internal static readonly List<Activity> Activities = new List<Activity>();
        internal static AlertDialog.Builder Dialog;

        private static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android";
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static int _running;

        // Handlers run on the device's one thread: await resumes here, and async void handlers are
        // counted until they end.
        public override void Post(SendOrPostCallback callback, object state) => Queue.Add(() => callback(state));

        public override void OperationStarted() => Interlocked.Increment(ref _running);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _running);
            Queue.Add(() => { });
        }

        private static void Main()
        {
            SetSynchronizationContext(new Device());
            Start(typeof(Device).Assembly.GetTypes().Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            PrintScreen();

            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                string[] word = line.Split(' ', 3);
                View view = Activities.Last().Views.Find(v => v.Name == word.ElementAtOrDefault(1));
                switch (word[0])
                {
                    case "ok" when Dialog != null:
                        AlertDialog.Builder dialog = Dialog;
                        Dialog = null;
                        dialog.Handler?.Invoke(dialog, EventArgs.Empty);
                        break;
                    case "type" when view is TextView text:
                        text.Text = word.ElementAtOrDefault(2) ?? "";
                        break;
                    case "done" when view is TextView text:
                        text.OnEditorAction(ImeAction.Done);
                        break;
                    case "click" when view != null:
                        view.PerformClick();
                        break;
                    case "date" when view is DatePicker picker && DateOnly.TryParseExact(word.ElementAtOrDefault(2), "yyyy-MM-dd", out DateOnly day):
                        picker.UpdateDate(day.Year, day.Month - 1, day.Day);
                        break;
                    default:
                        Console.WriteLine("Unbekannter Befehl: " + line);
                        break;
                }

                // The next line is read only when no handler is still running.
                while (_running > 0 || Queue.Count > 0)
                {
                    Queue.Take()();
                }
                PrintScreen();
            }
        }

        internal static void Start(Type activityType)
        {
            Activity activity = (Activity)Activator.CreateInstance(activityType);
            activity.Label = activityType.GetCustomAttribute<ActivityAttribute>().Label;
            if (activity.Label.StartsWith("@string/"))
            {
                activity.Label = XDocument.Load(ResourcePath("values", "strings")).Root.Elements("string").Single(s => (string)s.Attribute("name") == activity.Label.Substring(8)).Value;
            }
            Activities.Add(activity);
            // OnCreate runs at once, inside the caller's StartActivity, where Android creates the
            // new activity later on its main thread.
            activity.Create();
        }

        internal static List<View> Inflate(int layout)
        {
            string name = typeof(ResourceConstant.Layout).GetFields().Single(field => (int)field.GetValue(null) == layout).Name;
            List<View> views = new List<View>();
            foreach (XElement element in XDocument.Load(ResourcePath("layout", name)).Descendants())
            {
                string id = (string)element.Attribute(AndroidXml + "id");
                // Only elements with an android:id become views, each built from the
                // Android.Widget class named by its tag, in a flat list; Android inflates every
                // element into a tree.
                if (id == null)
                {
                    continue;
                }
                View view = (View)Activator.CreateInstance(Type.GetType("Android.Widget." + element.Name.LocalName));
                view.Name = id.Substring(id.IndexOf('/') + 1);
                view.Id = (int)typeof(ResourceConstant.Id).GetField(view.Name).GetValue(null);
                if (view is TextView text)
                {
                    text.Text = (string)element.Attribute(AndroidXml + "text") ?? "";
                }
                views.Add(view);
            }
            return views;
        }

        private static string ResourcePath(string folder, string name) => Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml");

        private static void PrintScreen()
        {
            Activity top = Activities.Last();
            Console.WriteLine($"== {top.Label}: {string.Join(" > ", Activities.Select(a => a.GetType().Name))}");
            foreach (View view in top.Views)
            {
                Console.WriteLine(view.Name + ": " + (view is DatePicker d ? $"{d.Year}-{d.Month + 1:D2}-{d.DayOfMonth:D2}" : ((TextView)view).Text));
            }
            if (Dialog != null)
            {
                Console.WriteLine($"-- {Dialog.Title}\n{Dialog.Message}\n[{Dialog.Button}]");
            }
        }
    }
}
