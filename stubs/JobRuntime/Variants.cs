/*
 * Stand-in: the job runtime's variable values, written for the replacement runtime in this folder.
 * Text, decimal numbers and lists of either, with the conversions, joins and list access that the
 * compiled job uses.
 */
using System.Collections.Generic;
using System.Globalization;
using WinAutomation.Shared.Interface;

namespace WinAutomation.Shared.Runtime.Variants
{
    public abstract class Variant
    {
        /// <summary>A copy of the value, so that an action's output doesn't alias its source.</summary>
        public static Variant CreateVariant(object value)
        {
            return ((Variant)value).Copy();
        }

        protected virtual Variant Copy()
        {
            return (Variant)MemberwiseClone();
        }

        public static explicit operator string(Variant value)
        {
            return value.ToString();
        }

        public static Variant operator +(Variant left, Variant right)
        {
            return new TextVariant((string)left + (string)right);
        }

        public virtual Variant this[Variant index]
        {
            get { throw new ActionException(1, "The value is not a list."); }
        }

        public virtual Variant GetProperty(string name)
        {
            throw new ActionException(1, "The value has no property " + name + ".");
        }
    }

    public class TextVariant : Variant
    {
        public TextVariant() : this("") { }

        public TextVariant(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }

    public class NumericVariant : Variant
    {
        public NumericVariant() { }

        public NumericVariant(decimal value)
        {
            Value = value;
        }

        public decimal Value { get; }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class ListVariant<T> : Variant where T : Variant
    {
        private List<T> items = new List<T>();

        public void Add(T item)
        {
            items.Add(item);
        }

        protected override Variant Copy()
        {
            var copy = (ListVariant<T>)base.Copy();
            copy.items = new List<T>(items);
            return copy;
        }

        public override Variant this[Variant index]
        {
            get
            {
                decimal position = ((NumericVariant)index).Value;
                if (position < 0 || position >= items.Count)
                {
                    throw new ActionException(1, "Index " + position + " is out of the list's range.");
                }
                return items[(int)position];
            }
        }

        public override Variant GetProperty(string name)
        {
            return name == "Count" ? new NumericVariant(items.Count) : base.GetProperty(name);
        }
    }
}
