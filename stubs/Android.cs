// Stand-in for the Android runtime (Mono.Android), which cannot be had without an Android
// workload and device: a context, the application's context, a view's visibility, the
// resource id manager and the main thread's queue (the main looper).
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.App
{
    public class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View
    {
        public View(Android.Content.Context context)
        {
        }

        public ViewStates Visibility { get; set; }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // The ids of this build are already final, so there is nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    /// <summary>
    /// The main thread's queue. Callbacks are posted to it and run, in order, when the host
    /// runs the queue; what they post while it runs is run too.
    /// </summary>
    public sealed class Looper
    {
        readonly Queue<Action> queue = new Queue<Action>();

        public static Looper MainLooper { get; } = new Looper();

        public void Post(Action action)
        {
            queue.Enqueue(action);
        }

        public void RunQueued()
        {
            while (queue.Count > 0)
                queue.Dequeue()();
        }
    }
}
