/*
 * Empty marker attribute; it has meaning only when applied.
 */
using System;

namespace Prirelin.Wpf.Barcodes.EntityHelper
{
    public class EntityAdminAttribute : Attribute { }
}
