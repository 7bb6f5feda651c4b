// Stand-in for Mono.Android's Android.Widget (no Android workload here): text views with text
// watchers, keyboard input types and input filters; buttons, switches, images, progress, date picker;
// adapter views (list, grid, spinner) with their adapters; toasts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using AndroidHost;

namespace Android.Widget
{
    public class TextView : View
    {
        static readonly Dictionary<string, InputTypes> Types = new Dictionary<string, InputTypes>
        {
            { "number", InputTypes.ClassNumber },
            { "numberDecimal", InputTypes.ClassNumber | InputTypes.NumberFlagDecimal },
            { "numberPassword", InputTypes.ClassNumber | InputTypes.NumberVariationPassword },
            { "phone", InputTypes.ClassPhone },
            { "textPassword", InputTypes.ClassText | InputTypes.TextVariationPassword }
        };

        string text = "";
        IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Hint { get; set; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        internal int Cursor { get; set; }
        public void SetFilters(IInputFilter[] value) => filters = value ?? new IInputFilter[0];

        public string Text
        {
            get => text;
            set
            {
                CheckThread();
                Replace(0, text.Length, value ?? "", 0);
            }
        }

        // Replaces text[start..end) through the input filters, moves the cursor, tells the text watchers.
        internal void Replace(int start, int end, string source, int? cursorAfter)
        {
            int s = 0, e = source.Length;
            foreach (var f in filters)
            {
                if (f.Filter(source, s, e, text, start, end) is string filtered)
                {
                    source = filtered;
                    s = 0;
                    e = filtered.Length;
                }
            }
            source = source.Substring(s, e - s);
            int before = end - start;
            text = text.Substring(0, start) + source + text.Substring(end);
            Cursor = cursorAfter ?? start + source.Length;
            TextChanged?.Invoke(this, new TextChangedEventArgs(text, start, before, source.Length));
        }

        internal bool Accepts(char c)
        {
            switch ((int)InputType & 0xF)
            {
                case (int)InputTypes.ClassNumber:
                    return char.IsDigit(c) || (c == '-' && InputType.HasFlag(InputTypes.NumberFlagSigned)) || (c == '.' && InputType.HasFlag(InputTypes.NumberFlagDecimal));
                case (int)InputTypes.ClassPhone:
                    return char.IsDigit(c) || "+*#(),-./N; ".IndexOf(c) >= 0;
                default:
                    return true;
            }
        }

        internal override string Detail()
        {
            int variation = (int)InputType & 0xFF0;
            var shown = variation == (int)InputTypes.TextVariationPassword || variation == (int)InputTypes.NumberVariationPassword ? new string('*', text.Length) : text;
            return " " + Quote(shown) + (text.Length == 0 && !string.IsNullOrEmpty(Hint) ? " hint " + Quote(Hint) : "");
        }

        internal static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";

        internal override void Apply(AttrSet a)
        {
            base.Apply(a);
            Text = a.Text("text") ?? Text;
            Hint = a.Text("hint") ?? Hint;
            InputType = Types.TryGetValue(a.Get("inputType") ?? "", out var t) ? t : InputType;
            if (int.TryParse(a.Get("maxLength"), out int max))
            {
                SetFilters(new IInputFilter[] { new InputFilterLengthFilter(max) });
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        internal override bool FocusableInTouchMode => true;
        internal override string Detail() => base.Detail() + (IsFocused ? " focused" : "");

        public void SetSelection(int index)
        {
            Cursor = index >= 0 && index <= Text.Length ? index : throw new IndexOutOfRangeException("setSelection(" + index + ") out of bounds for length " + Text.Length);
        }

        // Key presses of the soft keyboard after a tap at the end of the field; digit classes drop others.
        internal string TypeText(string keys)
        {
            RequestFocus();
            Cursor = Text.Length;
            foreach (char c in keys.Where(Accepts))
            {
                Replace(Cursor, Cursor, c.ToString(), null);
            }
            return null;
        }
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        protected CompoundButton(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }

        internal string Check(bool on)
        {
            if (Checked != on)
            {
                PerformClick();
            }
            return null;
        }

        internal override string Detail() => base.Detail() + (Checked ? " checked" : "");

        internal override void Apply(AttrSet a)
        {
            base.Apply(a);
            isChecked = a.Get("checked") == "true";
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class ImageView : View
    {
        int resource;
        Bitmap bitmap;

        public ImageView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public void SetImageResource(int resId)
        {
            resource = resId;
            bitmap = null;
        }

        public void SetImageBitmap(Bitmap bm)
        {
            bitmap = bm;
            resource = 0;
        }

        internal override string Detail()
        {
            if (bitmap != null)
            {
                return bitmap.IsRecycled ? " recycled bitmap" : " bitmap " + bitmap.Width + "x" + bitmap.Height;
            }
            return resource != 0 ? " " + Device.Require().Res.Name(resource) : "";
        }

        internal override void Apply(AttrSet a)
        {
            base.Apply(a);
            resource = a.Ref(a.Get("src") ?? a.Get("srcCompat"));
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public int Max { get; set; } = 100;
        /// <summary>
        /// This setter stores any value unclamped, unlike Android's ProgressBar, which limits
        /// progress to the range from 0 to Max.
        /// </summary>
        public int Progress { get; set; }
        /// <summary>
        /// The animate flag is ignored, unlike Android, which can animate the change.
        /// </summary>
        public void SetProgress(int progress, bool animate) => Progress = Math.Max(0, Math.Min(Max, progress));
        internal override string Detail() => " " + Progress + "/" + Max;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
            UpdateDate(DateTime.Today.Year, DateTime.Today.Month - 1, DateTime.Today.Day);
        }

        public int Year { get; private set; }
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }
        internal override string Detail() => " " + new DateTime(Year, Month + 1, DayOfMonth).ToString("yyyy-MM-dd");

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(this[position]);
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly IList items;

        internal ArrayAdapter(Context context, int resource, IList items)
        {
            this.context = context;
            this.resource = resource;
            this.items = items;
        }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
        {
            return new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));
        }

        public void SetDropDownViewResource(int resource)
        {
        }

        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(items[position]);
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            // A layout whose root is a group is accepted when one of its direct children is a
            // TextView, unlike Android's ArrayAdapter. Without a field id, Android requires the
            // layout root itself to be the TextView and throws IllegalStateException otherwise.
            var text = view as TextView ?? (view as ViewGroup)?.Children.OfType<TextView>().FirstOrDefault()
                ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, (IList)objects)
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        readonly List<View> rows = new List<View>();
        BaseAdapter observed;

        protected AdapterView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal IAdapter RawAdapter { get; private set; }
        public int Count => RawAdapter?.Count ?? 0;

        public Java.Lang.Object GetItemAtPosition(int position)
        {
            return position < 0 || position >= Count ? null : RawAdapter.GetItem(position);
        }

        internal void SetRawAdapter(IAdapter adapter)
        {
            if (observed != null)
            {
                observed.Changed -= rows.Clear;
            }
            RawAdapter = adapter;
            observed = adapter as BaseAdapter;
            if (observed != null)
            {
                observed.Changed += rows.Clear;
            }
            rows.Clear();
        }

        // Binds row N through the adapter, recycling the row view it gave last time.
        internal View RowView(int position)
        {
            while (rows.Count <= position)
            {
                rows.Add(null);
            }
            return rows[position] = RawAdapter.GetView(position, rows[position], this);
        }

        // A tap on row N: the row's own click listener if it has one, else the ItemClick listeners.
        internal string Tap(int position)
        {
            var row = RowView(position);
            if (!row.PerformClick())
            {
                ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, RawAdapter.GetItemId(position)));
            }
            return null;
        }

        internal void RaiseItemSelected(int position)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, RowView(position), position, RawAdapter.GetItemId(position)));
        }

        // The visible texts and images of a row, as one line.
        internal static string Summary(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
            {
                return "";
            }
            var sb = new StringBuilder(v is TextView || v is ImageView ? v.Detail() + (v.Enabled ? "" : " disabled") : "");
            sb.Append(v.Describe() is string d ? " " + d : "");
            foreach (var c in v is ViewGroup g && !(v is AdapterView) ? g.Children : new List<View>())
            {
                sb.Append(Summary(c));
            }
            return sb.ToString();
        }

        internal override void Apply(AttrSet a)
        {
            base.Apply(a);
            if (a.Get("entries") is string entries)
            {
                SetRawAdapter(new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleSpinnerItem, Device.Require().Res.GetStringArray(a.Ref(entries))));
            }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public IListAdapter Adapter
        {
            get => RawAdapter as IListAdapter;
            set => SetRawAdapter(value);
        }

        internal override string Detail() => " " + Count + " rows";
    }

    /// <summary>
    /// GridView derives from ListView here, so it passes an is-ListView test and inherits
    /// ListView's Adapter property. Android's GridView derives from AbsListView and is not a
    /// ListView.
    /// </summary>
    public class GridView : ListView
    {
        public GridView(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }
    }

    public class Spinner : AdapterView
    {
        int selected = InvalidPosition, notified = InvalidPosition;

        public Spinner(Context context, IAttributeSet attrs = null) : base(context, attrs)
        {
        }

        public ISpinnerAdapter Adapter
        {
            get => RawAdapter as ISpinnerAdapter;
            set
            {
                SetRawAdapter(value);
                selected = Count > 0 ? 0 : InvalidPosition;
                notified = InvalidPosition;
            }
        }

        public int SelectedItemPosition => selected;
        public Java.Lang.Object SelectedItem => GetItemAtPosition(selected);

        // As AbsSpinner: a position outside the items is ignored.
        public void SetSelection(int position)
        {
            selected = position >= 0 && position < Count ? position : selected;
        }

        internal string Select(string item)
        {
            int i = Enumerable.Range(0, Count).FirstOrDefault(n => string.Equals(GetItemAtPosition(n)?.ToString()?.Trim(), item.Trim(), StringComparison.OrdinalIgnoreCase), -1);
            SetSelection(i);
            return i < 0 ? "no item \"" + item + "\" in the spinner" : null;
        }

        // As AdapterView.checkSelectionChanged: the listener hears of each new selection at layout.
        internal override bool LayoutPass()
        {
            if (selected == notified || selected >= Count)
            {
                return false;
            }
            notified = selected;
            if (selected >= 0)
            {
                RaiseItemSelected(selected);
            }
            return true;
        }

        internal override void Apply(AttrSet a)
        {
            base.Apply(a);
            selected = Count > 0 ? 0 : InvalidPosition;
        }

        internal override string Detail()
        {
            var items = Enumerable.Range(0, Math.Min(Count, 12)).Select(i => GetItemAtPosition(i)?.ToString()).ToList();
            if (Count > 12)
            {
                items.Add("+" + (Count - 12));
            }
            return " [" + (selected >= 0 && selected < Count ? Summary(RowView(selected)).Trim().Trim('"') : "") + "]" + (Count > 0 ? " (" + string.Join("|", items) + ")" : "");
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// The context and duration are ignored and only the text is kept, unlike Android, which
        /// shows the toast for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };
        public void Show() => Device.Current?.AddToast(text);
    }
}
