// Stand-in for the Android device and its main looper (no Android workload here): runs the app's
// activities on the creating thread's UI queue, waits until the app is idle, takes host commands
// (typing, clicks, dialogs, camera, network, back) and renders the screen as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Provider;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using SkiaSharp;

namespace AndroidHost
{
    public sealed class Device
    {
        static Device current;
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        readonly int uiThread = System.Environment.CurrentManagedThreadId;
        readonly Dictionary<string, Prefs> prefs = new Dictionary<string, Prefs>();
        readonly UiContext context;
        int asyncOps, shots;
        double waitSeconds;

        public Device(string folder, Assembly app, int apiLevel = 28)
        {
            Folder = Path.GetFullPath(folder);
            SdCard = Path.Combine(Folder, "sdcard");
            Directory.CreateDirectory(Path.Combine(SdCard, "Pictures"));
            foreach (var name in new[] { "HOME", "XDG_CONFIG_HOME", "XDG_DOCUMENTS_DIR" })
            {
                System.Environment.SetEnvironmentVariable(name, Folder);
            }
            ApiLevel = apiLevel;
            // The device starts connected over Wi-Fi, and not cellular, whenever the host has any
            // non-loopback interface up; later host network changes are not followed, and only the
            // network command changes these flags.
            NetworkConnected = WiFi = NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            AppAssembly = app ?? throw new ArgumentNullException(nameof(app));
            context = new UiContext(this);
            HttpWatch.Start();
            System.Net.Http.HttpClient.DefaultProxy = System.Net.WebRequest.DefaultWebProxy = new NetworkGate();
            current = this;
            Res = new Res(app);
            Resources = new Resources();
            App = new Application();
        }

        public static Device Current => current;
        public string Folder { get; }
        public int ApiLevel { get; set; }
        public bool NetworkConnected { get; set; }
        public bool WiFi { get; set; }
        public bool Cellular { get; set; }
        public List<string> LogLines { get; } = new List<string>();
        public List<string> Toasts { get; } = new List<string>();
        public Activity CurrentActivity => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;
        public string Screen
        {
            get
            {
                string text = null;
                Execute(() => text = ScreenWriter.Render(this));
                return text ?? "== crashed while drawing: " + LogLines.LastOrDefault() + "\n";
            }
        }
        public string Overlay { get; set; }

        internal Assembly AppAssembly { get; }
        internal Application App { get; }
        internal Res Res { get; }
        internal Resources Resources { get; }
        internal string SdCard { get; }
        internal List<Activity> Stack { get; } = new List<Activity>();
        internal List<Dialog> Dialogs { get; } = new List<Dialog>();
        internal View Focus { get; set; }
        internal CameraRequest Camera { get; private set; }
        internal int ToastMark { get; private set; }
        internal int LogMark { get; private set; }
        internal bool IsUiThread => System.Environment.CurrentManagedThreadId == uiThread;
        internal IEnumerable<Dialog> OpenDialogs => Dialogs.Where(d => d.Visible && (d.Owner == null || d.Owner == CurrentActivity));
        internal Dialog TopDialog => OpenDialogs.LastOrDefault();

        internal static Device Require() => current ?? throw new InvalidOperationException("No device: create an AndroidHost.Device first");

        public void Log(string line)
        {
            lock (LogLines)
            {
                LogLines.Add(line);
            }
        }

        internal void AddToast(string text)
        {
            lock (Toasts)
            {
                Toasts.Add(text ?? "");
            }
        }

        internal ISharedPreferences Preferences(string name)
        {
            lock (prefs)
            {
                return prefs.TryGetValue(name, out var p) ? p : prefs[name] = new Prefs(Path.Combine(Folder, "shared_prefs", name + ".xml"));
            }
        }

        public string Start()
        {
            var main = Res.AppTypes(AppAssembly).FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Run(() => main == null ? "no activity has MainLauncher = true" : StartCommand(main.Name, new string[0]));
        }

        public string Start(string activityName, params string[] extras) => Run(() => StartCommand(activityName, extras));
        public string Do(string command) => Run(() => Command((command ?? "").Trim()));

        string Run(Func<string> action)
        {
            ToastMark = Toasts.Count;
            LogMark = LogLines.Count;
            string error = null;
            Pump(() => error = action());
            return (error != null ? "error: " + error + "\n" : "") + Screen;
        }

        internal void Post(Action action)
        {
            queue.Enqueue(action);
            signal.Set();
        }

        internal void RunOnUi(Action action)
        {
            if (IsUiThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
        }

        // Runs the UI queue until the app is idle: nothing queued, no HTTP request or pool work item in
        // flight, no CPU being spent, for 150 ms (1 s while an async-void method awaits); 60 s at most.
        void Pump(Action first)
        {
            if (!IsUiThread)
            {
                throw new InvalidOperationException("Drive the device from the thread that created it");
            }
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                Execute(first);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                long waitUntil = (long)(waitSeconds * 1000), lastBusy = 0, cpuAt = 0;
                waitSeconds = 0;
                var cpu = CpuTime();
                // Android's looper runs for the app's whole life. Here, queued work, posted
                // callbacks and awaited continuations run only while a Start or Do call pumps, and
                // anything posted after the call returns waits for the next one.
                while (clock.ElapsedMilliseconds < waitUntil + 60000)
                {
                    if (RunQueue() | LayoutPass())
                    {
                        lastBusy = clock.ElapsedMilliseconds;
                        continue;
                    }
                    long now = clock.ElapsedMilliseconds;
                    if (HttpWatch.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0 || now < waitUntil)
                    {
                        lastBusy = now;
                    }
                    if (now - cpuAt >= 50)
                    {
                        var c = CpuTime();
                        lastBusy = (c - cpu).TotalMilliseconds > 0.4 * (now - cpuAt) ? now : lastBusy;
                        cpu = c;
                        cpuAt = now;
                    }
                    if (now - lastBusy >= (Volatile.Read(ref asyncOps) > 0 ? 1000 : 150))
                    {
                        return;
                    }
                    signal.WaitOne(10);
                }
                Log("host: the app did not go idle within 60 s");
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
            }
        }

        static TimeSpan CpuTime()
        {
            using (var p = System.Diagnostics.Process.GetCurrentProcess())
            {
                return p.TotalProcessorTime;
            }
        }

        bool RunQueue()
        {
            bool ran = false;
            while (queue.TryDequeue(out var action))
            {
                ran = true;
                Execute(action);
            }
            return ran;
        }

        // An exception on the UI thread is the app's crash: logged, and the device goes on.
        void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                var frame = new System.Diagnostics.StackTrace(e).GetFrames().Select(f => f.GetMethod())
                    .FirstOrDefault(m => m?.DeclaringType != null && m.DeclaringType.Assembly == AppAssembly);
                // Android ends the process on such an exception; here only this line is logged,
                // naming the innermost app method on the stack when there is one.
                Log("FATAL EXCEPTION: " + e.GetType().FullName + ": " + e.Message + (frame != null ? " at " + frame.DeclaringType.FullName + "." + frame.Name : ""));
            }
        }

        // Spinners tell their listeners of a new selection when they are laid out.
        bool LayoutPass()
        {
            bool fired = false;
            var roots = OpenDialogs.Select(d => d.Content).ToList();
            roots.Add(CurrentActivity?.Decor);
            foreach (var r in roots.Where(r => r != null))
            {
                Execute(() => fired |= Layout(r));
            }
            return fired;
        }

        static bool Layout(View v)
        {
            bool fired = v.Visibility != ViewStates.Gone && v.LayoutPass();
            foreach (var c in v.Visibility != ViewStates.Gone && v is ViewGroup g ? g.Children.ToArray() : new View[0])
            {
                fired |= Layout(c);
            }
            return fired;
        }

        internal void Launch(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Component;
            // Only explicit activity classes and the image-capture action resolve; any other
            // implicit intent throws here, where Android would look for an installed app that
            // handles it.
            if (type == null ? intent.Action != MediaStore.ActionImageCapture : !typeof(Activity).IsAssignableFrom(type))
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }
            Post(() =>
            {
                var top = CurrentActivity;
                if (type == null)
                {
                    // No camera app runs: the request waits until the shoot or back command
                    // answers it, and a camera intent sent from a plain context is dropped.
                    Camera = caller != null ? new CameraRequest { Activity = caller, Code = requestCode, Intent = intent } : null;
                    caller?.PerformPause();
                    return;
                }
                var a = (Activity)Activator.CreateInstance(type);
                a.Intent = intent;
                a.Caller = caller;
                a.RequestCode = requestCode;
                top?.PerformPause();
                Stack.Add(a);
                Execute(() =>
                {
                    a.PerformCreate();
                    if (!a.IsFinishing)
                    {
                        a.PerformResume();
                        Post(a.PerformCreateOptionsMenu);
                    }
                });
            });
        }

        internal void Finish(Activity a)
        {
            a.IsFinishing = true;
            Post(() =>
            {
                int i = Stack.IndexOf(a);
                if (i < 0)
                {
                    return;
                }
                bool wasTop = i == Stack.Count - 1;
                a.PerformPause();
                Stack.RemoveAt(i);
                Dialogs.RemoveAll(d => d.Owner == a);
                Camera = Camera?.Activity == a ? null : Camera;
                Focus = Focus?.Context == a ? null : Focus;
                var next = CurrentActivity;
                if (wasTop && next != null && !next.IsFinishing)
                {
                    // A result reaches the caller only when the finishing activity was on top and
                    // the caller sits directly below it; Android keeps the result for the caller
                    // and delivers it when the caller resumes.
                    if (a.Caller == next && a.RequestCode >= 0)
                    {
                        next.PerformActivityResult(a.RequestCode, a.ResultCode, a.ResultData);
                    }
                    next.PerformResume();
                }
                a.PerformDestroy();
            });
        }

        string StartCommand(string name, string[] extras)
        {
            var type = Res.AppTypes(AppAssembly).FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                return "no activity " + name;
            }
            var intent = new Intent(App, type);
            foreach (var kv in extras.Where(x => !string.IsNullOrWhiteSpace(x)))
            {
                if (kv.IndexOf('=') <= 0)
                {
                    return "extras are key=value: " + kv;
                }
                intent.PutExtra(kv.Substring(0, kv.IndexOf('=')), kv.Substring(kv.IndexOf('=') + 1));
            }
            Launch(intent, null, -1);
            return null;
        }

        string Command(string line)
        {
            var words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0].ToLowerInvariant() : "", target = words.Length > 1 ? words[1] : "";
            string text = words.Length > 2 ? words[2] : "", rest = line.Substring(Math.Min(line.Length, verb.Length)).Trim();
            switch (verb)
            {
                case "":
                case "show":
                    return null;
                case "type":
                    return On<EditText>(target, e => e.TypeText(text));
                case "click":
                    return On<View>(target, v => v.Tap());
                case "check":
                    return text != "on" && text != "off" ? "use: check ID on|off" : On<CompoundButton>(target, c => c.Check(text == "on"));
                case "select":
                    return On<Spinner>(target, s => s.Select(text));
                case "row":
                    return On<ListView>(target, l => int.TryParse(text, out int n) && n >= 0 && n < l.Count ? l.Tap(n) : "no row " + text + " in " + target);
                case "sign":
                    return On<View>(target, v => Sign(v, text));
                case "menu":
                    return Menu(target);
                case "button":
                    var dialog = TopDialog;
                    var button = dialog?.Buttons.FirstOrDefault(b => string.Equals(b.Value.Item1?.Trim(), rest, StringComparison.OrdinalIgnoreCase));
                    if (button?.Value == null)
                    {
                        return dialog == null ? "no dialog is open" : "no button \"" + rest + "\" in the dialog";
                    }
                    dialog.Press(button.Value.Key);
                    return null;
                case "date":
                    if (!(TopDialog is DatePickerDialog picker))
                    {
                        return "no date picker is open";
                    }
                    if (!DateTime.TryParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    {
                        return "use: date YYYY-MM-DD";
                    }
                    picker.UpdateDate(date.Year, date.Month - 1, date.Day);
                    picker.Press(-1);
                    return null;
                case "shoot":
                    return Shoot();
                case "network":
                    if (rest != "on" && rest != "off")
                    {
                        return "use: network on|off";
                    }
                    NetworkConnected = WiFi = rest == "on";
                    Cellular = false;
                    return null;
                case "back":
                    return Back();
                case "start":
                    var args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    return args.Length == 0 ? "use: start ACTIVITY [key=value ...]" : StartCommand(args[0], args.Skip(1).ToArray());
                case "wait":
                    return double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out waitSeconds) ? null : "use: wait SECONDS";
                case "quit":
                    Stack.ForEach(Finish);
                    return null;
                default:
                    return "unknown command " + verb + " (type click check select row menu button date sign shoot network back start wait show quit)";
            }
        }

        // Finds a shown, enabled view of that id on top of the screen (the top dialog if one is open).
        string On<T>(string name, Func<T, string> act) where T : View
        {
            var activity = CurrentActivity;
            int id = Res.Id("id", name);
            var dialog = TopDialog;
            var root = dialog != null ? dialog.Content : activity?.Decor;
            var v = root == null ? null : FindShown(root, id);
            if (activity == null || id == 0 || Overlay != null || Camera != null || v == null)
            {
                return activity == null ? "no activity" : id == 0 ? "unknown id " + name : Overlay != null ? "the loading overlay \"" + Overlay + "\" covers the screen"
                    : Camera != null ? "the camera is open (shoot or back)" : dialog != null && activity.Decor.FindViewById(id) != null ? name + " is behind the open dialog"
                    : root?.FindViewById(id) != null ? name + " is not visible" : "no view " + name + " on the screen";
            }
            if (!(v is T t))
            {
                return name + " is a " + v.GetType().Name + ", not " + typeof(T).Name;
            }
            return v.Enabled ? act(t) : name + " is disabled";
        }

        static View FindShown(View v, int id)
        {
            if (v.Visibility != ViewStates.Visible)
            {
                return null;
            }
            if (v.Id == id)
            {
                return v;
            }
            return v is ViewGroup g && !(v is AdapterView) ? g.Children.Select(c => FindShown(c, id)).FirstOrDefault(x => x != null) : null;
        }

        internal static T FindFirst<T>(View v) where T : View
        {
            if (v.Visibility == ViewStates.Gone || v is T)
            {
                return v as T;
            }
            return (v as ViewGroup)?.Children.Select(FindFirst<T>).FirstOrDefault(x => x != null);
        }

        string Menu(string name)
        {
            var act = CurrentActivity;
            int id = Res.Id("id", name);
            if (act == null || Overlay != null || TopDialog != null || Camera != null)
            {
                return act == null ? "no activity" : "the screen is covered (dialog, overlay or camera)";
            }
            var nav = FindFirst<NavigationView>(act.Decor);
            if (nav?.Items.Items.Find(i => i.ItemId == id && i.Visible) is IMenuItem item)
            {
                (nav.ParentGroup as DrawerLayout)?.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
                nav.Select(item);
                return null;
            }
            return "no menu item " + name;
        }

        static string Sign(View v, string points)
        {
            var list = new List<float[]>();
            foreach (var xy in points.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(',')))
            {
                if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                {
                    return "use: sign ID x,y x,y ...";
                }
                list.Add(new[] { x, y });
            }
            long t0 = System.Environment.TickCount64;
            for (int i = 0; i <= list.Count && list.Count > 0; i++)
            {
                var action = i == 0 ? MotionEventActions.Down : i == list.Count ? MotionEventActions.Up : MotionEventActions.Move;
                var p = list[Math.Min(i, list.Count - 1)];
                v.OnTouchEvent(MotionEvent.Obtain(t0, t0 + i * 16, action, p[0], p[1], 0));
            }
            return list.Count > 0 ? null : "use: sign ID x,y x,y ...";
        }

        // The camera app: writes a real 1280x960 JPEG to EXTRA_OUTPUT and returns RESULT_OK.
        string Shoot()
        {
            var uri = Camera?.Intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;
            if (Camera == null || uri == null)
            {
                // Given no EXTRA_OUTPUT, Android's camera returns a small bitmap in the data
                // extra; this stub cancels the request instead.
                return Camera == null ? "no camera request is pending" : EndCamera(Result.Canceled, null) ?? "the request gave no EXTRA_OUTPUT";
            }
            Directory.CreateDirectory(Path.GetDirectoryName(uri.Path));
            using (var bitmap = new SKBitmap(1280, 960))
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { IsAntialias = true })
            using (var file = File.Create(uri.Path))
            {
                paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(1280, 960),
                    new[] { new SKColor(40, 90, 160), new SKColor(230, 200, 120) }, SKShaderTileMode.Clamp);
                canvas.DrawRect(0, 0, 1280, 960, paint);
                paint.Shader = null;
                paint.Color = SKColors.White;
                canvas.DrawCircle(320 + (shots * 97) % 640, 480, 180, paint);
                paint.Color = new SKColor(200, 40, 40);
                canvas.DrawRect(100, 100 + (shots++ * 53) % 600, 300, 200, paint);
                canvas.Flush();
                bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
            }
            return EndCamera(Result.Ok, new Intent { Data = uri });
        }

        string EndCamera(Result result, Intent data)
        {
            var request = Camera;
            Camera = null;
            request.Activity.PerformActivityResult(request.Code, result, data);
            request.Activity.PerformResume();
            return null;
        }

        string Back()
        {
            var act = CurrentActivity;
            var dialog = TopDialog;
            if (act == null || Overlay != null || (dialog != null && !dialog.Cancelable))
            {
                return act == null ? "no activity" : Overlay != null ? "the loading overlay is not cancelable" : "the dialog is not cancelable";
            }
            if (Camera != null)
            {
                return EndCamera(Result.Canceled, null);
            }
            if (dialog != null)
            {
                dialog.Cancel();
            }
            else
            {
                act.OnBackPressed();
            }
            return null;
        }

        internal sealed class CameraRequest
        {
            public Activity Activity;
            public int Code;
            public Intent Intent;
        }

        // The UI thread's synchronization context: posts to the UI queue, counts async-void methods.
        sealed class UiContext : SynchronizationContext
        {
            readonly Device device;

            public UiContext(Device device)
            {
                this.device = device;
            }

            public override void Post(SendOrPostCallback d, object state) => device.Post(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref device.asyncOps);
            public override void OperationCompleted() => Interlocked.Decrement(ref device.asyncOps);
            public override SynchronizationContext CreateCopy() => this;

            /// <summary>
            /// From another thread this blocks until the UI queue next runs, which here happens
            /// only during a Start or Do call.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                if (device.IsUiThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    device.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }
        }
    }

    // The device's network state for HTTP: with the network off, every request goes to a closed port and fails
    // as it would on a device with no connection.
    internal sealed class NetworkGate : System.Net.IWebProxy
    {
        public System.Net.ICredentials Credentials { get; set; }

        /// <summary>
        /// Only HTTP that uses the default proxy is cut off; raw sockets and clients with their own
        /// proxy settings still reach the network, unlike on a device with no connection.
        /// </summary>
        public Uri GetProxy(Uri destination) => new Uri("http://127.0.0.1:1/");

        public bool IsBypassed(Uri host) => Device.Current?.NetworkConnected != false;
    }

    // Counts HTTP requests in flight (HttpClient, WebClient and HttpWebRequest all report here).
    internal sealed class HttpWatch : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static readonly object Gate = new object();
        static IDisposable subscription;
        static int inFlight;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Start()
        {
            lock (Gate)
            {
                subscription = subscription ?? System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            }
        }

        public void OnNext(System.Diagnostics.DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
            }
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref inFlight);
            }
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref inFlight);
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
