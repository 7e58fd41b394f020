/*
 * Exposes the "Mes" web API: every request is logged when the controller is built, and three
 * actions use the request's parameters. Info answers with clock, process and environment details
 * as JSON. Print picks one of two printing back ends by which parameters are present. DownEL opens
 * a download confirmation window, but only when the process is not running as a service.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using Apewer;
using Apewer.Web;
using Apewer.Surface;

namespace MesKeeper.Mes
{
    /// <summary>
    /// Mes 相关的功能。
    /// </summary>
    [Api("Mes")]
    public class MesController : ApiController
    {
        /// <summary>
        /// The base constructor receives a delegate that casts the instance back to MesController
        /// and runs Init, so each request is logged before its action runs.
        /// </summary>
        public MesController() : base(c => ((MesController)c).Init()) { }

        void Init()
        {
            // Logs the function, HTTP method, original URL and posted text, giving a trace of
            // every call whatever the action.
            Logger.Write("MesController", Request.Function, string.Format("收到 {0} 请求。", Request.Method), Request.Url.OriginalString, Request.PostText);
        }

        /// <summary>
        /// 获取程序信息。
        /// </summary>
        [Caption("获取程序信息")]
        public void Info()
        {
            // 获取当前时钟。
            var now = DateTime.Now;
            // 当前时钟。
            var clock = new Json();
            // The clock is sent both as a stamp and as readable text, so a client can parse the
            // first and show the second.
            clock.SetProperty("stamp", now.Stamp());
            clock.SetProperty("lucid", now.Lucid(true, true, true, true));
            // 程序。
            var program = new Json();
            // The process is queried separately for its id and its working set. The working set is
            // a byte count read at the moment of the call.
            program.SetProperty("pid", Process.GetCurrentProcess().Id);
            program.SetProperty("workset", Process.GetCurrentProcess().WorkingSet64);
            program.SetProperty("command", Environment.CommandLine);
            program.SetProperty("directory", Environment.CurrentDirectory);
            program.SetProperty("exePath", RuntimeUtility.ExecutablePath);
            // The version is the executing assembly's own version, not the OS version reported
            // under environment.
            program.SetProperty("version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // 环境。
            var environment = new Json();
            environment.SetProperty("machine", Environment.MachineName);
            environment.SetProperty("user", Environment.UserName);
            environment.SetProperty("cpus", Environment.ProcessorCount);
            environment.SetProperty("os", Environment.OSVersion.VersionString);
            environment.SetProperty("version", Environment.OSVersion.Version.ToString());
            environment.SetProperty("interactive", Environment.UserInteractive);
            environment.SetProperty("ticks", Environment.TickCount);
            environment.SetProperty("return", Environment.NewLine);
            environment.SetProperty("tempDir", Path.GetTempPath());
            environment.SetProperty("tempFile", Path.GetTempFileName());
            // 响应。
            Response.Data.SetProperty("clock", clock);
            // The three groups land as separate properties of Response.Data, so the response has
            // the shape {clock, program, environment}.
            Response.Data.SetProperty("program", program);
            Response.Data.SetProperty("environment", environment);
        }

        /// <summary>
        /// 打印。
        /// </summary>
        [Caption("调用打印狗")]
        public string Print()
        {
            // Each value is read through several accepted parameter names. "code" and "content"
            // appear in both lists, so one request value can feed either mode.
            var templateName = Request.Parameter("templateName", "template", "name");
            var code = Request.Parameter("code", "content", "text");
            // PrintDog.PrintCode
            if (templateName.NotEmpty() && code.NotEmpty())
            {
                // The first mode wins whenever both templateName and code are non-empty, even if
                // btw is also given.
                Logger.Write("MesController", "PrintDog", "收到请求。", templateName, code);
                // The back end's returned string is returned as the response.
                return PrintDog.PrintMethods.PrintCode(templateName, code);
            }
            // PrintDog.BarTender
            var templatePath = Request.Parameter("btw", "btwpath");
            // Reached only when the first pair is incomplete. For example, btw plus text, without
            // templateName, goes to BarTender with that text.
            var content = Request.Parameter("content", "code", "text");
            if (templatePath.NotEmpty() && content.NotEmpty())
            {
                if (templatePath.IsEmpty()) { Logger.Write("MesController", "PrintDog", "未指定 BarTender 模板文件路径。"); return "未指定 BarTender 模板文件路径。"; }
                if (content.IsEmpty()) { Logger.Write("MesController", "PrintDog", "未指定填充模板的内容。"); return "未指定填充模板的内容。"; }
                return PrintDog.BarTender.Print(templatePath, content);
            }
            // 出错。
            return "缺少参数。";
        }

        [Caption("调用下载狗")]
        public string DownEL()
        {
            // The action shows a window, so it refuses with a message when Program.InService is
            // set.
            if (Program.InService) { return "当前进程正在以服务运行，不支持弹出界面。"; }
            // items must be a property of the posted JSON data; a missing or false-valued property
            // ends the call with an error text.
            var itemsJson = Request.Data.GetProperty("items"); if (!itemsJson) { return "参数 items 无效。"; }
            // An empty array after parsing is reported separately from a missing property.
            var items = itemsJson.Array<DownloadDog.Item>(true); if (items.IsEmpty()) { return "无法解析 items 参数。"; }
            var title = Request.Parameter("window", "title");
            DownloadDog.Methods.ComfirmDownload(items, title);
            // A null result means the confirmation was started, and error cases return a message
            // instead.
            return null;
        }
    }
}
