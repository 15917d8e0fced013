/*
 * Pairs a non-negative count with a MeasurementType, checked once in the constructor; Auto carries
 * the value 1, and an int converts implicitly to an Absolute count, so 5 prints as 5.Absolute in
 * ToString.
 */
using System;
using System.ComponentModel;
using Quararel.Maui.Converters;
using Quararel.Maui.Models.Enums;

namespace Quararel.Maui.Models;

[TypeConverter(typeof(ItemCountTypeConverter))]
public struct ItemCount
{
    public static ItemCount Auto => new ItemCount(1, MeasurementType.Auto);

    public int Value
    {
        get;
    }

    public MeasurementType MeasurementType
    {
        get;
    }

    public bool IsAuto => MeasurementType == MeasurementType.Auto;

    public bool IsAbsolute => MeasurementType == MeasurementType.Absolute;

    public ItemCount(int value) : this(value, MeasurementType.Absolute)
    {
    }

    public ItemCount(int value, MeasurementType measurementType)
    {
        // Negative counts are rejected here, and the implicit int conversion runs through this
        // check too, so assigning -1 throws ArgumentException.
        if (value < 0)
        {
            throw new ArgumentException($"{nameof(value)} is less than 0", nameof(value));
        }

        Value = value;
        MeasurementType = measurementType;
    }

    public override bool Equals(object? obj) => obj != null && obj is ItemCount && Equals((ItemCount)obj);

    private bool Equals(ItemCount other)
    {
        return MeasurementType == other.MeasurementType
            && Value.Equals(other.Value);
    }

    public override int GetHashCode()
    {
        // Unchecked lets the multiply by 397 wrap instead of throwing when overflow checking is
        // on; counts that compare equal on type and value get equal hashes.
        unchecked
        {
            return (MeasurementType.GetHashCode() * 397) ^ Value.GetHashCode();
        }
    }

    public static implicit operator ItemCount(int absoluteValue)
    {
        return new ItemCount(absoluteValue);
    }

    public override string ToString()
    {
        return $"{Value}.{MeasurementType}";
    }
}
