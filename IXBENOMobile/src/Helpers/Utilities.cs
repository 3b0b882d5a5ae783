using System.Collections.Generic;
using System.Linq;

namespace IXBENO.Mobile.Helpers
{
    public static class Utilities
    {
        /// <summary>
        /// Enum.GetValues returns an untyped Array, hence the Cast. Values come
        /// out in order of their underlying numbers.
        /// </summary>
        public static List<T> ListOfEnumValues<T>() where T : struct
        {
            return System.Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }
    }
}
