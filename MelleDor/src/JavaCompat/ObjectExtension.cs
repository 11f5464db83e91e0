/*
 * Converts between .NET values and Java objects by boxing them in JavaHolder; only holders made
 * here can be unboxed again.
 */
using Java.Lang;
using System;

namespace MelleDor.JavaCompat
{
    public static class ObjectExtension
    {
        public static TObject ToNetObject<TObject>(this Java.Lang.Object value)
        {
            // Null becomes default(TObject), for example 0 for int, and a held instance of another
            // type throws InvalidCastException at the cast.
            if (value == null)
            {
                return default(TObject);
            }

            if ((value is JavaHolder))
            {
                return (TObject)((JavaHolder)value).Instance;
            }

            throw new InvalidOperationException("Unable to convert to .NET object. Only Java.Lang.Object created with .ToJavaObject() can be converted.");
        }

        public static Java.Lang.Object ToJavaObject<TObject>(this TObject value)
        {
            if (value == null)
            {
                return null;
            }

            return new JavaHolder(value);
        }
    }

}
