/*
 * Two Format overloads returning bytes, plus a default encrypt and decrypt pair for strings.
 */
namespace IXBENO.Mobile.Helpers
{
    public interface IEncryptionProvider
    {
        byte[] Format(string text);
        byte[] Format(byte[] buffer, int length);
        string DefaultEncrypt(string text);
        string DefaultDecrypt(string encrypted);
    }
}
