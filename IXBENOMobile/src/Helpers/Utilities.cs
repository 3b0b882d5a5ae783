using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXBENO.Mobile.Helpers
{
    public static class Utilities
    {
        /// <summary>
        /// Enum.GetValues returns an untyped Array, hence the cast through IEnumerable. Values come
        /// out in order of their underlying numbers.
        /// </summary>
        public static List<T> ListOfEnumValues<T>() where T : struct
        {
            return ((IEnumerable)System.Enum.GetValues(typeof(T))).Cast<T>().ToList();
        }
    }
}
