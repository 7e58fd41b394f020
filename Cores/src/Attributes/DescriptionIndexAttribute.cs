/*
 * Attribute that adds an integer index to a standard description text; the index is set by the
 * constructor and can be changed afterwards.
 */
using System;
using System.ComponentModel;

namespace Cores.Attributes
{
    /// <summary>
    ///显示文本，并附加索引。
    /// </summary>
    public class DescriptionIndexAttribute : DescriptionAttribute
    {
        /// <summary>
        /// 初始化显示文本特性。
        /// </summary>
        public DescriptionIndexAttribute(string description, int index) : base(description)
        {
            Index = index;
        }

        /// <summary>
        /// 附加索引。
        /// </summary>
        public int Index { get; set; }
    }
}
