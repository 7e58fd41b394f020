using Apewer;
using Apewer.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MesKeeper {

    internal class StaticController : ApiController {

        const string Prefix = "MesKeeper.Static.";

        static readonly int PrefixLength = Prefix.Length;

        static string[] _files = null;

        static Assembly _assembly = null;

        public StaticController() : base(c => ((StaticController)c).Execute(), null) { }

        /// <summary>
        /// Resources are found lazily on the first request and cached in static fields for every
        /// later instance; two requests arriving together may both fill them, which only repeats
        /// the same work.
        /// </summary>
        bool Execute() {
            if (_assembly == null) _assembly = Assembly.GetExecutingAssembly();
            if (_files == null) { var all = _assembly.GetManifestResourceNames(); var result = new List<String>(all.Length);
                // Only resources whose names begin with the prefix are listed, stored without it,
                // so "MesKeeper.Static.app.js" becomes "app.js".
                foreach (var i in all) { if (!i.StartsWith(Prefix)) continue;
                    result.Add(i.Substring(PrefixLength)); }
                result.Sort(); _files = result.ToArray(); }
            var segments = Request.Url.Segments;
            // One segment means the root address "/", which serves the start page.
            if (segments.Length == 1) SetStaticFile("index.html");
            else if (segments.Length == 2) { var name = ApiUtility.Segmental(Request, 1, true).Lower();
            if (name.IsEmpty()) name = "index.html";
                SetStaticFile(name); }
            // Returning false after the model is set appears to end the request with this
            // response.
            return false; }

        void SetStaticFile(String name) { var path = TextUtility.Merge(Prefix, name);
            var stream = _assembly.GetManifestResourceStream(path);
            SetStaticFile(stream, NetworkUtility.Mime(name)); }

        void SetStaticFile(Stream stream, String contentType) { // 设置 HTTP 响应的指定文件。
            if (stream == null) { Response.Model = new ApiStatusModel(404); return; } // 文件不存在。
            // An extension with no known type still goes out as a generic binary stream.
            if (contentType.IsEmpty()) contentType = "application/octet-stream";
            var model = new ApiStreamModel(stream, true); // 使用只读文件流输出。
            model.ContentType = contentType;
            Response.Model = model; } }
}
