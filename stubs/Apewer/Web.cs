// Stand-in for Apewer's web API (Apewer.Web), written from the callers in MesKeeper: [Api] controllers on an
// HttpListener, routed /<api>/<function> without regard to case, request parameters from the query, the
// form or a JSON body, Response.Data sent as JSON, and the default controller (static files) for the rest.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Apewer.Web
{

    /// <summary>Publishes the class as a controller under the name; its public methods are the functions.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ApiAttribute : Attribute
    {
        public ApiAttribute(string name = null, string caption = null, string description = null) { Name = name; Caption = caption; Description = description; }
        public string Name { get; }
        public string Caption { get; }
        public string Description { get; }
    }

    public abstract class ApiController
    {

        internal Func<ApiController, bool> Initializer;
        internal Action<ApiController> Default;

        protected ApiController() { }

        /// <summary>The initializer runs before the function; default runs when the function is not found.</summary>
        protected ApiController(Action<ApiController> initializer, Action<ApiController> @default = null)
        {
            if (initializer != null) Initializer = c => { initializer(c); return true; };
            Default = @default;
        }

        /// <summary>The initializer runs before the function; returning false ends the request there.</summary>
        protected ApiController(Func<ApiController, bool> initializer, Action<ApiController> @default = null)
        {
            Initializer = initializer;
            Default = @default;
        }

        public ApiRequest Request { get; internal set; }

        public ApiResponse Response { get; internal set; }

    }

    public abstract class ApiController<T> : ApiController where T : ApiController<T>
    {
        protected ApiController() { }
        protected ApiController(Action<ApiController> initializer, Action<ApiController> @default = null) : base(initializer, @default) { }
        protected ApiController(Func<ApiController, bool> initializer, Action<ApiController> @default = null) : base(initializer, @default) { }
    }

    public sealed class ApiRequest
    {

        internal NameValueCollection Query = new NameValueCollection();
        internal NameValueCollection Form = new NameValueCollection();

        public Uri Url { get; internal set; }

        /// <summary>The HTTP method.</summary>
        public string Method { get; internal set; }

        /// <summary>The name of the called function (as the method is named).</summary>
        public string Function { get; internal set; }

        /// <summary>The body as text.</summary>
        public string PostText { get; internal set; }

        /// <summary>The body as JSON; an empty object when the body is no JSON object.</summary>
        public Json Data { get; internal set; } = new Json();

        /// <summary>The first non-empty value of the names, looked up in the query, the form and the JSON body.</summary>
        public string Parameter(params string[] names)
        {
            if (names == null) return null;
            foreach (var name in names)
            {
                if (string.IsNullOrEmpty(name)) continue;
                var value = Query[name];
                if (string.IsNullOrEmpty(value)) value = Form[name];
                if (string.IsNullOrEmpty(value) && Data.IsObject)
                {
                    var property = ((Newtonsoft.Json.Linq.JObject)Data.Token).Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (property != null) value = Data[property.Name];
                }
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return null;
        }

    }

    public sealed class ApiResponse
    {

        /// <summary>The data sent in the JSON reply.</summary>
        public Json Data { get; set; } = new Json();

        /// <summary>When set, this is sent instead of the JSON reply.</summary>
        public ApiModel Model { get; set; }

        /// <summary>Sends the text instead of the JSON reply.</summary>
        public void Text(string text, string contentType = "text/plain") => Model = new ApiTextModel(text, contentType);

        public void Text(Json json, string contentType = "application/json") => Text(json?.ToString() ?? "null", contentType);

    }

    /// <summary>A reply sent as it is, instead of the JSON reply.</summary>
    public abstract class ApiModel
    {
        public string ContentType { get; set; }
        internal abstract void Output(HttpListenerResponse response);
    }

    public sealed class ApiStatusModel : ApiModel
    {
        public ApiStatusModel(int status) { Status = status; }
        public int Status { get; }
        internal override void Output(HttpListenerResponse response)
        {
            response.StatusCode = Status;
            response.ContentLength64 = 0;
        }
    }

    public sealed class ApiStreamModel : ApiModel
    {
        private readonly Stream _stream;
        private readonly bool _dispose;
        public ApiStreamModel(Stream stream, bool dispose = true) { _stream = stream; _dispose = dispose; ContentType = "application/octet-stream"; }
        internal override void Output(HttpListenerResponse response)
        {
            try
            {
                response.ContentType = ContentType;
                if (_stream.CanSeek) response.ContentLength64 = _stream.Length - _stream.Position;
                _stream.CopyTo(response.OutputStream);
            }
            finally { if (_dispose) _stream.Dispose(); }
        }
    }

    internal sealed class ApiTextModel : ApiModel
    {
        private readonly string _text;
        public ApiTextModel(string text, string contentType) { _text = text ?? ""; ContentType = contentType; }
        internal override void Output(HttpListenerResponse response)
        {
            var bytes = Encoding.UTF8.GetBytes(_text);
            response.ContentType = (ContentType ?? "text/plain") + "; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }

    public static class ApiUtility
    {

        /// <summary>A segment of the URL path, counted from 1; null when absent.</summary>
        public static string Segmental(this ApiRequest request, int index, bool decode = false)
        {
            if (request?.Url == null || index < 1) return null;
            var segments = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (index > segments.Length) return null;
            var segment = segments[index - 1];
            return decode ? Uri.UnescapeDataString(segment) : segment;
        }

        /// <summary>Renderer: the property names of Response.Data in camel case.</summary>
        public static void SetCamelJsonToResponseData(ApiResponse response)
        {
            if (response?.Data != null) response.Data = response.Data.Camel();
        }

    }

    public sealed class ApiOptions
    {

        internal Type DefaultController;

        /// <summary>The controller for the URLs that no [Api] function matches.</summary>
        public void SetDefault<T>() where T : ApiController => DefaultController = typeof(T);

        /// <summary>Lets /favicon.ico reach the default controller; otherwise it is answered with 404.</summary>
        public bool AllowFavIcon { get; set; }

        /// <summary>Adds the CORS headers and answers the OPTIONS requests.</summary>
        public bool WithAccessControl { get; set; }

        /// <summary>Adds the server's time to the JSON reply.</summary>
        public bool WithClock { get; set; }

        /// <summary>Adds the milliseconds the request took to the JSON reply.</summary>
        public bool WithDuration { get; set; }

        /// <summary>Adds the exception's type and stack to the JSON reply of a failed function.</summary>
        public bool WithException { get; set; }

        /// <summary>Called on each response before its Data is sent.</summary>
        public Action<ApiResponse> DefaultRenderer { get; set; }

    }

    public static class ApiProgram
    {

        private static readonly ApiOptions _options = new ApiOptions();
        private static Dictionary<string, Type> _controllers;

        public static ApiOptions Options { get => _options; }

        /// <summary>Serves the API on the end point from a background thread and returns at once; a failure to listen is logged.</summary>
        public static HttpListener Mini(IPEndPoint endPoint)
        {
            var host = endPoint.Address.Equals(IPAddress.Any) ? "+" : endPoint.Address.ToString();
            var prefix = "http://" + host + ":" + endPoint.Port + "/";
            var listener = new HttpListener();
            try
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
            }
            catch (Exception ex)
            {
                Logger.Write("ApiProgram", prefix, "Error", ex.GetType().Name, ex.Message);
                return null;
            }
            Logger.Write("ApiProgram", prefix, "Listening");
            var thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { if (listener.IsListening) continue; return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static Dictionary<string, Type> Controllers()
        {
            if (_controllers != null) return _controllers;
            var controllers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in ApiTypes.Classes().Where(t => typeof(ApiController).IsAssignableFrom(t)))
            {
                var api = type.GetCustomAttribute<ApiAttribute>(false);
                if (api == null) continue;
                var name = string.IsNullOrEmpty(api.Name) ? type.Name : api.Name;
                if (controllers.ContainsKey(name)) Logger.Write("ApiProgram", "Api " + name, "Duplicate", type.FullName, controllers[name].FullName);
                else controllers.Add(name, type);
            }
            return _controllers = controllers;
        }

        private static MethodInfo Function(Type type, string name)
        {
            return type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && !m.IsSpecialName && !m.IsGenericMethod
                    && m.GetParameters().Length == 0 && m.DeclaringType != typeof(object) && !m.DeclaringType.Assembly.Equals(typeof(ApiController).Assembly));
        }

        private static void Handle(HttpListenerContext context)
        {
            var watch = Stopwatch.StartNew();
            var http = context.Response;
            try
            {
                var request = Read(context.Request);
                var response = new ApiResponse();
                if (_options.WithAccessControl)
                {
                    http.AddHeader("Access-Control-Allow-Origin", "*");
                    http.AddHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                    http.AddHeader("Access-Control-Allow-Headers", "*");
                    if (request.Method == "OPTIONS") { http.StatusCode = 204; return; }
                }

                var segments = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                Type type = null;
                MethodInfo function = null;
                if (segments.Length == 2 && Controllers().TryGetValue(Uri.UnescapeDataString(segments[0]), out type))
                {
                    function = Function(type, Uri.UnescapeDataString(segments[1]));
                }
                if (function == null)
                {
                    if (!_options.AllowFavIcon && request.Url.AbsolutePath.Equals("/favicon.ico", StringComparison.OrdinalIgnoreCase)) { http.StatusCode = 404; return; }
                    type = _options.DefaultController;
                    if (type == null) { http.StatusCode = 404; return; }
                }
                else request.Function = function.Name;

                string error = null;
                Exception exception = null;
                try
                {
                    var controller = (ApiController)Activator.CreateInstance(type, true);
                    controller.Request = request;
                    controller.Response = response;
                    var go = controller.Initializer == null || controller.Initializer(controller);
                    if (go)
                    {
                        if (function == null) controller.Default?.Invoke(controller);
                        else
                        {
                            var result = function.Invoke(controller, null);
                            if (function.ReturnType == typeof(string)) error = (string)result;
                            else if (result is Json json) response.Data = json;
                            else if (result != null) response.Data = Json.From(result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    exception = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    error = exception.Message;
                    Logger.Write("ApiProgram", request.Url.AbsolutePath, "Error", exception.GetType().Name, exception.Message);
                }

                if (response.Model != null && exception == null)
                {
                    response.Model.Output(http);
                    return;
                }
                if (error == null) _options.DefaultRenderer?.Invoke(response);
                var reply = new Json();
                reply.SetProperty("status", error == null ? "ok" : "error");
                if (error != null) reply.SetProperty("message", error);
                if (_options.WithClock) reply.SetProperty("clock", DateTime.Now.Lucid());
                if (_options.WithDuration) reply.SetProperty("duration", watch.ElapsedMilliseconds);
                if (exception != null && _options.WithException) reply.SetProperty("exception", Json.From(new { type = exception.GetType().FullName, message = exception.Message, stack = exception.StackTrace }));
                reply.SetProperty("data", error == null ? response.Data : null);
                new ApiTextModel(reply.ToString(), "application/json").Output(http);
            }
            catch (Exception ex)
            {
                Logger.Write("ApiProgram", "Handle", ex.GetType().Name, ex.Message);
                try { http.StatusCode = 500; } catch { }
            }
            finally
            {
                try { http.Close(); } catch { }
            }
        }

        private static ApiRequest Read(HttpListenerRequest http)
        {
            var request = new ApiRequest { Url = http.Url, Method = http.HttpMethod.ToUpperInvariant() };
            request.Query = ParseQuery(http.Url.Query);
            if (http.HasEntityBody)
            {
                using (var reader = new StreamReader(http.InputStream, http.ContentEncoding ?? Encoding.UTF8)) request.PostText = reader.ReadToEnd();
                var type = (http.ContentType ?? "").ToLowerInvariant();
                if (type.Contains("application/x-www-form-urlencoded")) request.Form = ParseQuery(request.PostText);
                else
                {
                    var json = Json.From(request.PostText);
                    if (json != null && json.IsObject) request.Data = json;
                }
            }
            return request;
        }

        private static NameValueCollection ParseQuery(string query)
        {
            var result = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(query)) return result;
            foreach (var pair in query.TrimStart('?').Split('&'))
            {
                if (pair.Length < 1) continue;
                var index = pair.IndexOf('=');
                var name = index < 0 ? pair : pair.Substring(0, index);
                var value = index < 0 ? "" : pair.Substring(index + 1);
                result.Add(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
            }
            return result;
        }

    }

    /// <summary>A controller that serves the files under its root folder; a folder gives its index.html.</summary>
    public class StaticController : ApiController
    {

        public StaticController() : base(c => { var s = (StaticController)c; s.Execute(Uri.UnescapeDataString(s.Request.Url.AbsolutePath)); return false; }) { }

        /// <summary>The folder of the files: "static" beside the program.</summary>
        protected virtual string GetRoot() => StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "static");

        protected virtual void Execute(string urlPath)
        {
            var root = Path.GetFullPath(GetRoot()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var path = Path.GetFullPath(Path.Combine(root, (urlPath ?? "").TrimStart('/', '\\')));
            if (Directory.Exists(path)) path = Path.Combine(path, "index.html");
            if (!path.StartsWith(root, StringComparison.Ordinal) || !File.Exists(path))
            {
                Response.Model = new ApiStatusModel(404);
                return;
            }
            Response.Model = new ApiStreamModel(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), true)
            {
                ContentType = NetworkUtility.Mime(path) ?? "application/octet-stream",
            };
        }

    }

}
