// Stand-in for Apewer's CronAttribute, JumpStatement and CaptionAttribute, written from the callers in MesKeeper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Apewer
{

    /// <summary>Tells a loop or a chain of handlers to stop or to go on.</summary>
    public enum JumpStatement
    {
        Break,
        Continue,
    }

    /// <summary>A display name of a method or a property.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string title = null) { Title = title; }
        public string Title { get; }
    }

    public enum CronCycle
    {
        /// <summary>Once, when the crons start.</summary>
        Startup,
    }

    /// <summary>Marks a class whose constructor is a job; Start creates each Startup class once.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class CronAttribute : Attribute
    {

        private static readonly object Locker = new object();
        private static readonly List<Thread> Threads = new List<Thread>();
        private static bool _started;

        public CronAttribute(CronCycle cycle) { Cycle = cycle; }

        public CronCycle Cycle { get; }

        /// <summary>Creates every [Cron(Startup)] class of the loaded assemblies once, each on its own thread; a failing job is logged.</summary>
        public static void Start()
        {
            lock (Locker)
            {
                if (_started) return;
                _started = true;
            }
            foreach (var type in ApiTypes.Classes().Where(t => t.GetCustomAttribute<CronAttribute>(false)?.Cycle == CronCycle.Startup))
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        Logger.Write("Cron", type.FullName, "Start");
                        Activator.CreateInstance(type, true);
                    }
                    catch (Exception ex)
                    {
                        var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                        Logger.Write("Cron", type.FullName, "Error", inner.GetType().Name, inner.Message);
                    }
                });
                thread.IsBackground = true;
                lock (Locker) Threads.Add(thread);
                thread.Start();
            }
        }

        /// <summary>Waits up to the timeout for the running jobs to end.</summary>
        public static void Break(int timeout)
        {
            Thread[] threads;
            lock (Locker) threads = Threads.ToArray();
            var end = DateTime.Now.AddMilliseconds(timeout);
            foreach (var thread in threads)
            {
                var left = (int)(end - DateTime.Now).TotalMilliseconds;
                if (left <= 0 || !thread.Join(left)) break;
            }
        }

    }

    /// <summary>Finds the classes of the loaded assemblies that use this library.</summary>
    internal static class ApiTypes
    {
        internal static IEnumerable<Type> Classes()
        {
            var name = typeof(ApiTypes).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(x => x.Name == name)) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    if (type.IsClass && !type.IsAbstract) yield return type;
                }
            }
        }
    }

}
