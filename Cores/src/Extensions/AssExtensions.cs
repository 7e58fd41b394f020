/*
 * For every assembly loaded in the current app domain, this walks its references depth-first and
 * loads each one with Assembly.Load. It returns every assembly reached this way, each listed once.
 * A loaded assembly appears in the list only if some other assembly references it. References that
 * fail to load are skipped silently, so the list can come back partial.
 */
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
        public static List<Assembly> GetReferanceAssemblies()
        {
            AppDomain domain = AppDomain.CurrentDomain;

            List<Assembly> list = new List<Assembly>();
            foreach (Assembly assembly in domain.GetAssemblies())
            {
                GetReferanceAssemblies(assembly, list);
            }

            return list;
        }

        private static void GetReferanceAssemblies(Assembly assembly, List<Assembly> list)
        {
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                try
                {
                    Assembly referenced = Assembly.Load(reference);
                    // This check keeps duplicates out and stops the recursion when references form
                    // a cycle or are reached twice.
                    if (!list.Contains(referenced))
                    {
                        list.Add(referenced);
                        GetReferanceAssemblies(referenced, list);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
