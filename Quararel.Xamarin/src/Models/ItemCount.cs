/*
 * Count for XAML that is either absolute or automatic, converted from markup by
 * ItemCountTypeConverter and from int implicitly. Values are non-negative and immutable, and
 * equality and hashing use both the number and the measurement type.
 */
using System;
using Quararel.Xamarin.Converters;
using Quararel.Xamarin.Models.Enums;
using Xamarin.Forms;

namespace Quararel.Xamarin.Models
{
    [TypeConverter(typeof(ItemCountTypeConverter))]
    public struct ItemCount
    {
        /// <summary>
        /// Auto carries Value 1 yet differs from ItemCount(1), which is Absolute, because equality
        /// checks the type first.
        /// </summary>
        public static ItemCount Auto => new ItemCount(1, MeasurementType.Auto);

        public int Value { get; }
        public MeasurementType MeasurementType { get; }

        public bool IsAuto => MeasurementType == MeasurementType.Auto;
        public bool IsAbsolute => MeasurementType == MeasurementType.Absolute;
        public ItemCount(int value) : this(value, MeasurementType.Absolute)
        {
        }

        public ItemCount(int value, MeasurementType measurementType)
        {
            if (value < 0)
            {
                throw new ArgumentException("value is less than 0", nameof(value));
            }

            Value = value;
            MeasurementType = measurementType;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj is ItemCount && Equals((ItemCount) obj);
        }

        private bool Equals(ItemCount other)
        {
            if (MeasurementType != other.MeasurementType) return false;

            return Value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply by 397 wrap on overflow instead of throwing.
                return (MeasurementType.GetHashCode() * 397) ^ Value.GetHashCode();
            }
        }

        public static implicit operator ItemCount(int absoluteValue)
        {
            return new ItemCount(absoluteValue);
        }

        public override string ToString()
        {
            // Formats as value, dot, type name, for example "3.Absolute".
            return $"{Value}.{MeasurementType}";
        }
    }
}
