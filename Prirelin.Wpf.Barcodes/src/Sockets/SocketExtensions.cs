/*
 * Adds the raw TCP client service to a Prism container and returns the registry for chaining.
 */
using Prirelin.Wpf.Barcodes.Sockets;
using Prism.Ioc;
using Prism.Modularity;
namespace Prirelin.Wpf.Barcodes.Sockets
{
    public static class SocketExtensions
    {
        public static IContainerRegistry AddRawTcpSocketService(this IContainerRegistry services)
        {
            // Register is transient, so each resolve gets its own socket state.
            services.Register<ITcpRawClientService, TcpRawClientService>();
            return services;
        }
    }
}
