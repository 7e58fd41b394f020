/*
 * Registers HttpApiInvoker with its options in a Prism container. It also registers a
 * ServiceProvider that holds the HttpClient factory, which is what the invoker's constructor
 * takes.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;

namespace Cores.Https
{
    public static class HttpApiInvokerExtension
    {
        public static void AddHttpInvoker(this IContainerRegistry services, Action<HttpApiInvokerOptions>? action)
        {
            // These defaults are applied first. The action, if given, can then overwrite them.
            var options = new HttpApiInvokerOptions
            {
                IsUseHttpClient = true,
                Message = "this is test"
            };
            action?.Invoke(options);
            // Every resolve returns this same options instance.
            services.Register<HttpApiInvokerOptions>(_ => options);
            // HttpApiInvoker takes its IHttpClientFactory from this provider.
            services.RegisterInstance(new ServiceCollection().AddHttpClient().BuildServiceProvider());
            services.Register<IHttpApiInvoker, HttpApiInvoker>();
        }

        public static void AddHttpInvoker(this IContainerRegistry services)
        {
            services.AddHttpInvoker(null);
        }

        /// <summary>
        /// This only registers the invoker, not the ServiceProvider that its constructor needs.
        /// </summary>
        public static void AddHttpWebApiInvoker(this IServiceCollection services)
        {
            services.AddTransient<IHttpApiInvoker, HttpApiInvoker>();
        }
    }
}
