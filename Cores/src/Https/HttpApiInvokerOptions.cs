/*
 * Holds two settings, registered by AddHttpInvoker.
 */
namespace Cores.Https
{
    public class HttpApiInvokerOptions
    {
        public bool IsUseHttpClient { get; set; }

        public string Message { get; set; }
    }
}
