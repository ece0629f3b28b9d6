using System;

/// <summary>
/// Argument and state checks that throw when a condition fails.
/// </summary>
internal static class Guard
{
    /// <summary>Throws <see cref="ArgumentException" /> when the condition is false.</summary>
    public static void Requires(bool condition, string message)
    {
        if (!condition)
        {
            throw new ArgumentException(message);
        }
    }

    /// <summary>Throws <see cref="ArgumentException" /> when the condition is true.</summary>
    public static void RequiresNot(bool condition, string message, string paramName = null)
    {
        if (condition)
        {
            throw new ArgumentException(message, paramName);
        }
    }

    /// <summary>Throws <see cref="ArgumentNullException" /> when the value is null.</summary>
    public static void NotNull(object value, string paramName)
    {
        if (value == null)
        {
            throw new ArgumentNullException(paramName);
        }
    }

    /// <summary>Throws when the string is null or empty.</summary>
    public static void NotNullOrEmpty(string value, string message)
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException(message);
        }
    }

    /// <summary>Throws <see cref="ArgumentException" /> when the value is null.</summary>
    public static void NotNullArgument(object value, string paramName, string message)
    {
        if (value == null)
        {
            throw new ArgumentException(message, paramName);
        }
    }

    /// <summary>Throws <see cref="ArgumentException" /> when the value is not an instance of the type.</summary>
    public static void InstanceOf(object value, Type type, string message)
    {
        if (!type.IsInstanceOfType(value))
        {
            throw new ArgumentException(message);
        }
    }

    /// <summary>Throws <see cref="ArgumentException" /> when the value is an instance of none of the types.</summary>
    public static void InstanceOfAny(object value, Type[] types, string message)
    {
        foreach (Type type in types)
        {
            if (type.IsInstanceOfType(value))
            {
                return;
            }
        }
        throw new ArgumentException(message);
    }

    /// <summary>Throws <see cref="ArgumentOutOfRangeException" /> when the value is not positive.</summary>
    public static void Positive(float value, string message)
    {
        if (!(value > 0))
        {
            throw new ArgumentOutOfRangeException(null, message);
        }
    }

    /// <summary>Throws <see cref="ArgumentOutOfRangeException" /> when the value lies outside min..max (both inclusive).</summary>
    public static void InRange<T>(T value, T min, T max, string message) where T : IComparable<T>
    {
        if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
        {
            throw new ArgumentOutOfRangeException(null, message);
        }
    }

    /// <summary>Throws <see cref="ArgumentOutOfRangeException" /> when the value is less than min.</summary>
    public static void AtLeast<T>(T value, T min, string paramName, string message) where T : IComparable<T>
    {
        if (value.CompareTo(min) < 0)
        {
            throw new ArgumentOutOfRangeException(paramName, message);
        }
    }
}
