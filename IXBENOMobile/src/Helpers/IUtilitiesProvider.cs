/*
 * Declares helpers for JSON conversion, nullable conversion, equivalence tests, copying a stream
 * to a file, listing enum values and cloning.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace IXBENO.Mobile.Helpers
{
	public interface IUtilitiesProvider
	{
		string ConvertToJson(object input);
		T FromJson<T>(string json);
		T? ToNullable<T>(object obj) where T : struct;
		bool AreEquivalent<T>(T item1, T item2) where T : new();
		void StreamToFile(Stream input, string fileOut);
		List<T> ListOfEnumValues<T>();
		T Clone<T>(T obj);

	}
}
