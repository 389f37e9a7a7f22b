// Stand-in for RAGENativeUI's menu items: a plain item, and a numeric scroller that steps its value
// between its minimum and maximum.
using System;
using System.Globalization;

namespace RAGENativeUI.Elements
{
    public delegate void ItemScrollerEvent(UIMenuScrollerItem sender, int oldIndex, int newIndex);

    public class UIMenuItem
    {
        public UIMenuItem(string text, string description)
        {
            // The description is dropped in this stub; RAGENativeUI keeps it in the item's
            // Description property.
            Text = text;
        }

        public string Text { get; }

        public override string ToString() => Text;
    }

    public abstract class UIMenuScrollerItem : UIMenuItem
    {
        protected UIMenuScrollerItem(string text, string description) : base(text, description)
        {
        }

        public event ItemScrollerEvent IndexChanged;

        public int Index { get; set; }

        public abstract string OptionText { get; }

        protected abstract int OptionCount { get; }

        internal void Step(int by)
        {
            int oldIndex = Index;
            Index = Math.Max(0, Math.Min(OptionCount - 1, Index + by));
            if (Index != oldIndex) IndexChanged?.Invoke(this, oldIndex, Index);
        }

        public override string ToString() => Text + " < " + OptionText + " >";
    }

    public class UIMenuNumericScrollerItem<T> : UIMenuScrollerItem
    {
        private readonly double minimum;
        private readonly double maximum;
        private readonly double step;

        public UIMenuNumericScrollerItem(string text, string description, T minimum, T maximum, T step) : base(text, description)
        {
            this.minimum = Convert.ToDouble(minimum);
            this.maximum = Convert.ToDouble(maximum);
            this.step = Convert.ToDouble(step);
        }

        public T Value
        {
            get => (T)Convert.ChangeType(minimum + Index * step, typeof(T));
            set => Index = (int)Math.Round((Convert.ToDouble(value) - minimum) / step);
        }

        public override string OptionText => Convert.ToString(Value, CultureInfo.InvariantCulture);

        protected override int OptionCount => (int)Math.Round((maximum - minimum) / step) + 1;
    }
}
