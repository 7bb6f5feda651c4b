// Stand-in for what an Android device's display shows (no Android workload here): the current
// activity's view tree, drawer, dialogs, camera, toasts, loading overlay and log lines, as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content.PM;
using Android.Support.Design.Internal;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    /// <summary>
    /// Renders the device as indented text: the current activity's visible view tree, its
    /// navigation drawers with their visible menu items, the open dialogs, the camera, and then the
    /// toasts and log lines after their marks. Plain layouts with no id are folded into their
    /// children. A view whose detail throws shows the exception in place of its detail, and the
    /// rest of the screen still renders.
    /// </summary>
    internal static class ScreenWriter
    {
        static readonly HashSet<Type> Plain = new HashSet<Type>
        {
            typeof(ViewGroup), typeof(LinearLayout), typeof(FrameLayout), typeof(RelativeLayout), typeof(ScrollView), typeof(ScrimInsetsFrameLayout)
        };

        public static string Render(Device d)
        {
            var sb = new StringBuilder();
            var act = d.CurrentActivity;
            if (act == null)
            {
                sb.Append("== (no activity)\n");
            }
            else
            {
                sb.Append("== ").Append(act.GetType().Name).Append(' ').Append(TextView.Quote(act.Title ?? ""));
                sb.Append(act.Info.ScreenOrientation == ScreenOrientation.Landscape ? " landscape\n" : "\n");
                var navs = new List<NavigationView>();
                Tree(sb, d, act.Decor, -1, navs);
                foreach (var nav in navs)
                {
                    bool open = (nav.ParentGroup as DrawerLayout)?.IsDrawerOpen(0) == true;
                    sb.Append("drawer ").Append(Name(d, nav)).Append(open ? " open\n" : " closed\n");
                    foreach (var c in nav.Children)
                    {
                        Tree(sb, d, c, 1, navs);
                    }
                    foreach (var item in nav.Items.Items.Where(i => i.Visible))
                    {
                        sb.Append(' ', 2 + 2 * item.Depth).Append("menu ").Append(Name(d, item.ItemId)).Append(' ').Append(TextView.Quote(item.Title ?? ""))
                            .Append(item.IsChecked ? " checked\n" : "\n");
                    }
                }
            }
            foreach (var dialog in d.OpenDialogs.ToList())
            {
                sb.Append(dialog.Header).Append(dialog.Cancelable ? "\n" : " not cancelable\n");
                if (dialog.Message != null)
                {
                    sb.Append("  ").Append(TextView.Quote(dialog.Message)).Append('\n');
                }
                if (dialog.Content != null)
                {
                    Tree(sb, d, dialog.Content, 1, null);
                }
                if (dialog.Buttons.Count > 0)
                {
                    sb.Append("  buttons").Append(string.Concat(dialog.Buttons.Values.Select(b => " [" + b.Item1 + "]"))).Append('\n');
                }
            }
            if (d.Camera != null)
            {
                var uri = d.Camera.Intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput);
                sb.Append("camera open").Append(uri != null ? " -> " + ((Android.Net.Uri)uri).Path : "").Append(" (shoot or back)\n");
            }
            lock (d.Toasts)
            {
                foreach (var t in d.Toasts.Skip(d.ToastMark))
                {
                    sb.Append("toast ").Append(TextView.Quote(t)).Append('\n');
                }
            }
            if (d.Overlay is string overlay)
            {
                sb.Append("loading ").Append(TextView.Quote(overlay)).Append('\n');
            }
            lock (d.LogLines)
            {
                foreach (var line in d.LogLines.Skip(d.LogMark))
                {
                    sb.Append("log ").Append(line).Append('\n');
                }
            }
            return sb.ToString();
        }

        static string Name(Device d, View v) => Name(d, v.Id);
        static string Name(Device d, int id) => id != 0 ? d.Res.Name(id) : "-";

        static void Tree(StringBuilder sb, Device d, View v, int depth, List<NavigationView> navs)
        {
            if (v.Visibility != ViewStates.Visible)
            {
                return;
            }
            // Navigation views are collected and listed after the whole tree as drawers. Dialog
            // content passes null here, so inside a dialog they are drawn in place.
            if (v is NavigationView nav && navs != null)
            {
                navs.Add(nav);
                return;
            }
            bool shown = depth >= 0 && !(v.Id == 0 && Plain.Contains(v.GetType()));
            if (shown)
            {
                sb.Append(' ', depth * 2).Append(Name(d, v)).Append(' ').Append(v.TypeLabel ?? v.GetType().Name).Append(Safe(v.Detail));
                sb.Append(v.Enabled ? "" : " disabled").Append(Safe(() => v.Describe() is string s ? " " + s : "")).Append('\n');
                depth++;
            }
            if (v is ListView list)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    int row = i;
                    sb.Append(' ', Math.Max(0, depth) * 2).Append('#').Append(i).Append(' ').Append(Safe(() => AdapterView.Summary(list.RowView(row)).Trim())).Append('\n');
                }
            }
            else if (v is ViewGroup g && !(v is AdapterView))
            {
                foreach (var c in g.Children.ToArray())
                {
                    Tree(sb, d, c, Math.Max(depth, 0), navs);
                }
            }
        }

        static string Safe(Func<string> f)
        {
            try
            {
                return f();
            }
            catch (Exception e)
            {
                return " (" + e.GetType().Name + ": " + e.Message + ")";
            }
        }
    }
}
