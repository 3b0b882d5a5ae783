// Stand-in for ModernHttpClient's NativeMessageHandler: on a phone it hands requests to the
// platform's HTTP stack; here it is the framework's own HttpClientHandler.
namespace ModernHttpClient
{
	public class NativeMessageHandler : System.Net.Http.HttpClientHandler
	{
	}
}
