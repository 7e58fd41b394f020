using Apewer;
using Apewer.Web;
using System;

namespace MesKeeper
{
    [Api("Mes")]
    class MesController : ApiController
    {
        public MesController() : base(c => ((MesController)c).Init(), null) { }

        private void Init()
        {
            Logger.Write("MesController", Request.Function, string.Format("收到 {0} 请求。", Request.Method), Request.Url.OriginalString, Request.PostText);
        }

        [Caption("获取程序信息")]
        public void Info()
        {
            var now = DateTime.Now;
            var clock = new Json();
            clock.SetProperty("stamp", now.Stamp());
            clock.SetProperty("lucid", now.Lucid());

            var program = new Json();
            program.SetProperty("pid", System.Diagnostics.Process.GetCurrentProcess().Id);
            program.SetProperty("workset", System.Diagnostics.Process.GetCurrentProcess().WorkingSet64);
            program.SetProperty("command", System.Environment.CommandLine);
            program.SetProperty("directory", System.Environment.CurrentDirectory);
            program.SetProperty("exePath", RuntimeUtility.ExecutablePath);
            program.SetProperty("version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());

            var environment = new Json();
            environment.SetProperty("machine", System.Environment.MachineName);
            environment.SetProperty("user", System.Environment.UserName);
            environment.SetProperty("cpus", System.Environment.ProcessorCount);
            environment.SetProperty("os", System.Environment.OSVersion.VersionString);
            environment.SetProperty("version", System.Environment.OSVersion.Version.ToString());
            environment.SetProperty("interactive", System.Environment.UserInteractive);
            environment.SetProperty("ticks", System.Environment.TickCount);
            environment.SetProperty("return", System.Environment.NewLine);
            environment.SetProperty("tempDir", System.IO.Path.GetTempPath());
            environment.SetProperty("tempFile", System.IO.Path.GetTempFileName());

            Response.Data.SetProperty("clock", clock);
            Response.Data.SetProperty("program", program);
            Response.Data.SetProperty("environment", environment);
        }

        [Caption("调用打印狗")]
        public string Print()
        {
            //new 版本
            var templateName = Request.Parameter("templateName", "template", "name");
            var code = Request.Parameter("code", "content", "text");
            if (templateName.NotEmpty() && code.NotEmpty())
            {
                Logger.Write("MesController", "PrintDog", "收到请求。", templateName, code);
                return PrintDog.PrintMethods.PrintCode(templateName, code);
            }

            //old 版本
            var path = Request.Parameter("btw", "btwpath");
            var text = Request.Parameter("content", "code", "text");
            if (path.NotEmpty() && text.NotEmpty())
            {
                if (path.IsEmpty())
                {
                    Logger.Write("MesController", "PrintDog", "未指定 BarTender 模板文件路径。");
                    return "未指定 BarTender 模板文件路径。";
                }
                if (text.IsEmpty())
                {
                    Logger.Write("MesController", "PrintDog", "未指定填充模板的内容。");
                    return "未指定填充模板的内容。";
                }
                return PrintDog.BarTender.Print(path, text);
            }

            return "缺少参数。";
        }

        [Caption("调用下载狗")]
        public string DownEL()
        {
            if (Program.InService)
            {
                return "当前进程正在以服务运行，不支持弹出界面。";
            }

            var itemsJson = Request.Data.GetProperty("items");
            if (!itemsJson)
            {
                return "参数 items 无效。";
            }

            var items = itemsJson.Array<DownloadDog.Item>(true);
            if (items.IsEmpty())
            {
                return "无法解析 items 参数。";
            }

            var title = Request.Parameter("window", "title");
            DownloadDog.Methods.ComfirmDownload(items, title);
            return null;
        }
    }
}
