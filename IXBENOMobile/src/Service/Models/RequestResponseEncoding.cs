/*
 * Matching encoding options for requests and responses, numbered from None 0 to
 * EncryptedAndCompressed 3.
 */
namespace IXBENO.Mobile.Service.Models
{
	public enum RequestEncoding
	{
		None,
		Encrypted,
		Compressed,
		EncryptedAndCompressed
	}

	public enum ResponseEncoding
	{
		None,
		Encrypted,
		Compressed,
		EncryptedAndCompressed
	}
}
