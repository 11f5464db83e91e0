/*
 * Java-side box that carries one .NET object reference through Java APIs.
 */
namespace MelleDor.JavaCompat
{
    class JavaHolder : Java.Lang.Object
    {
        public readonly object Instance;
        public JavaHolder(object instance)
        {
            Instance = instance;
        }
    }
}
