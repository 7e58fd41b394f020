using System.Reflection;
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using Prism.Ioc;
using Microsoft.Extensions.DependencyInjection;
namespace Cores.Extensions
{
    public static class AssExtensions
    {
        /// <summary>
        /// This walks the references of every loaded assembly and loads each one, which can add
        /// assemblies to the AppDomain. The roots appear in the list only if something references
        /// them.
        /// </summary>
        public static List<Assembly> GetReferanceAssemblies()
        {
            AppDomain domain = AppDomain.CurrentDomain;

            List<Assembly> list = new List<Assembly>();
            foreach (Assembly asms in domain.GetAssemblies())
            {
                GetReferanceAssemblies(asms, list);
            }

            return list;
        }

        private static void GetReferanceAssemblies(Assembly assembly, List<Assembly> list)
        {
            foreach (AssemblyName ams in assembly.GetReferencedAssemblies())
            {
                try
                {
                    Assembly assembly1 = Assembly.Load(ams);
                    // The Contains check stops reference cycles and repeated visits.
                    if (!list.Contains(assembly1))
                    {
                        list.Add(assembly1);
                        // Assemblies that fail to load are skipped, together with everything they
                        // reference.
                        GetReferanceAssemblies(assembly1, list);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
