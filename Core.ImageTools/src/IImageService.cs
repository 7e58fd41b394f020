using OpenCvSharp;
using System.Collections.Generic;

namespace Core.ImageTools
{
    /// <summary>
    /// Contract for stitching grayscale images side by side into one annotated colour file. Both
    /// overloads return true after saving, and report errors as stitching exceptions instead of
    /// returning false.
    /// </summary>
    public interface IImageService
    {
        /// <summary>
        /// 三张图片拼接到一起，并添加上备注信息
        /// </summary>
        /// <param name="img1">图片1</param>
        /// <param name="img2">图片2</param>
        /// <param name="img3">图片3</param>
        /// <param name="remark">备注信息</param>
        /// <param name="filePath">生成文件的完整路劲名，如/root/1.png</param>
        /// <param name="offset">备注信息距离图片底部的距离</param>
        bool WriteImagesToOne(Mat img1, Mat img2, Mat img3, string remark, string filePath, int offset = 50);

        /// <summary>
        /// 多张图片拼接到一起，并添加上备注信息
        /// </summary>
        /// <param name="mats">图片集合</param>
        /// <param name="remark">备注信息</param>
        /// <param name="filePath">生成文件的完整路劲名，如/root/1.png</param>
        /// <param name="offset">备注信息距离图片底部的距离</param>
        bool WriteImagesToOne(List<Mat> mats, string remark, string filePath, int offset = 50);
    }
}
