/*
 * Empty marker attribute; it has meaning only when applied.
 */
using System;

namespace Prirelin.Wpf.Barcodes.ServiceHelper
{
    public class ServiceOrmAttribute : Attribute
    {
        public ServiceOrmAttribute()
        {
        }
    }
}
