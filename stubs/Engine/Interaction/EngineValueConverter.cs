// Part of the eye-tracking engine client stand-in: converts a stored engine value to the type a
// reader asks for (enums from names or numbers, numbers between kinds, property bags between the
// two client generations, string lists from any string sequence).
namespace Tobii.Interaction.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    internal static class EngineValueConverter
    {
        public static bool TryConvert<T>(object raw, out T value)
        {
            object converted;
            if (TryConvert(raw, typeof(T), out converted))
            {
                value = (T)converted;
                return true;
            }

            value = default(T);
            return false;
        }

        public static bool TryConvert(object raw, Type target, out object value)
        {
            value = null;
            if (raw == null)
            {
                if (!target.IsValueType || Nullable.GetUnderlyingType(target) != null)
                {
                    return true;
                }

                return false;
            }

            // A list is copied, so a reader never changes the stored value.
            if (target == typeof(List<string>) && raw is IEnumerable<string>)
            {
                value = ((IEnumerable<string>)raw).ToList();
                return true;
            }

            if (target.IsInstanceOfType(raw))
            {
                value = raw;
                return true;
            }

            var underlying = Nullable.GetUnderlyingType(target) ?? target;

            try
            {
                if (underlying.IsEnum)
                {
                    var text = raw as string;
                    if (text != null)
                    {
                        value = Enum.Parse(underlying, text, true);
                        return true;
                    }

                    if (raw is Enum || raw is IConvertible)
                    {
                        var number = Convert.ChangeType(raw, Enum.GetUnderlyingType(underlying), CultureInfo.InvariantCulture);
                        value = Enum.ToObject(underlying, number);
                        return true;
                    }

                    return false;
                }

                if (typeof(PropertyBag).IsAssignableFrom(underlying) && raw is PropertyBag)
                {
                    var bag = (PropertyBag)Activator.CreateInstance(underlying, true);
                    bag.CopyFrom((PropertyBag)raw);
                    value = bag;
                    return true;
                }

                if (underlying == typeof(string))
                {
                    value = Convert.ToString(raw, CultureInfo.InvariantCulture);
                    return true;
                }

                if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(underlying))
                {
                    value = Convert.ChangeType(raw, underlying, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
                value = null;
                return false;
            }

            return false;
        }
    }
}
