/*
 * Provides general helpers built on Json.NET. ConvertToJson and FromJson wrap it directly.
 * AreEquivalent and Clone reuse those two, so equality and copying follow whatever the serializer
 * writes. The remaining helpers do safe type conversion, list an enum's values and copy a stream
 * to a file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXBENO.Mobile.Droid.Helpers
{
	public class Utilities : IXBENO.Mobile.Helpers.IUtilitiesProvider
	{
	    /// <summary>
        /// Convert an object to a json string
        /// </summary>
        public string ConvertToJson(object input)
        {
            return JsonConvert.SerializeObject(input);
        }

        /// <summary>
        /// Convert a json string to an object
        /// </summary>
        public T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Example: "42" gives 42 for int, while null input or a failed conversion such as "abc"
        /// gives null. The empty catch swallows every exception Convert.ChangeType raises.
        /// </summary>
        public T? ToNullable<T>(object obj) where T : struct
        {
            T? returnValue = null;

            try
            {
                if (obj != null)
                {
                    returnValue = (T)System.Convert.ChangeType(obj, typeof(T));
                }
            }
            catch { }
            return returnValue;
        }

        /// <summary>
        /// Two nulls are equal and one null is not. Otherwise the items are compared by their JSON
        /// text, so only serialized members count.
        /// </summary>
        public bool AreEquivalent<T>(T item1, T item2) where T:new()
        {
            if (item1 == null && item2 == null)
            {
                return true;
            }

            if ((item1 == null && item2 != null) || (item1 != null && item2 == null))
            {
                return false;
            }

            return ConvertToJson(item1) == ConvertToJson(item2);
        }

        /// <summary>
        /// Copies in 16 KiB chunks until Read returns 0. The input stream is left open for the
        /// caller.
        /// </summary>
        public void StreamToFile(Stream input, string fileOut)
        {
            var buffer = new byte[16 * 1024];

            // Create truncates an existing file, so nothing of an older, longer file remains.
            using (var fs = new FileStream(fileOut, FileMode.Create, FileAccess.Write))
            {
                int nread;
                while ((nread = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    fs.Write(buffer, 0, nread);
                }

                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Returns null when T is not an enum.
        /// </summary>
        public List<T> ListOfEnumValues<T>()
        {
            var enumtype = typeof(T);
            if (enumtype.IsEnum)
            {
                return System.Enum.GetValues(enumtype).Cast<T>().ToList();
            }

            return null;
        }

        /// <summary>
        /// Makes a deep copy by JSON round trip. Members the serializer skips come back at their
        /// default values.
        /// </summary>
        public T Clone<T>(T obj)
        {
            return FromJson<T>(ConvertToJson(obj));
        }
	}
}
