/*
 * Concatenates grayscale images side by side on a black canvas, converts the result to BGR, draws
 * red text on it and writes it to a file with OpenCV's ImWrite, returning that call's success
 * flag. Both overloads size the canvas as the sum of the widths by the tallest height, then copy
 * each image into its own column, aligned to the top, through a region view. The three-image
 * overload adds a strip of offset pixels below the images for the remark and releases the caller's
 * inputs. The list overload draws a timestamp and the remark over the images themselves. Any error
 * is rethrown as a new Exception that carries only the original message.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.ImageTools
{
    public class ImageService : IImageService
    {
        /// <summary>
        /// 三张图片拼接到一起，并添加上备注信息
        /// </summary>
        /// <param name="img1">图片1</param>
        /// <param name="img2">图片2</param>
        /// <param name="img3">图片3</param>
        /// <param name="remark">备注</param>
        /// <param name="filePath">生成文件的完整路劲名，如/root/1.png</param>
        /// <param name="offset">备注信息距离图片底部的距离</param>
        public bool WriteImagesToOne(Mat img1, Mat img2, Mat img3, string remark, string filePath, int offset = 50)
        {
            // These are declared outside the try block so that finally can release whichever Mats
            // were created before a failure.
            Mat? dstImage = null;
            Mat? dstImage3 = null;
            try
            {
                //获取每张图片的宽度
                int img1_width = img1.Cols;
                //获取图片高度
                int img1_height = img1.Rows;

                // For example, widths 100, 200 and 300 with heights 80, 120 and 90 give a canvas
                // 600 wide and 170 tall when offset is 50.
                int img2_width = img2.Cols;
                int img2_height = img2.Rows;

                int img3_width = img3.Cols;
                int img3_height = img3.Rows;

                //拼接图片后的总宽度
                int dst_width = img1_width + img2_width + img3_width;
                //拼接后的高度
                int dst_height = Math.Max(img1_height, Math.Max(img2_height, img3_height));
                //创建一个总图
                dstImage = new Mat(dst_height + offset, dst_width, MatType.CV_8UC1, Scalar.Black);
                //合并图片
                using (Mat img1_part = dstImage[new Rect(0, 0, img1_width, img1_height)])
                using (Mat img2_part = dstImage[new Rect(img1_width, 0, img2_width, img2_height)])
                using (Mat img3_part = dstImage[new Rect(img1_width + img2_width, 0, img3_width, img3_height)])
                {
                    // The region views share dstImage's pixels, so each copy writes straight into
                    // the canvas.
                    img1.CopyTo(img1_part);
                    img2.CopyTo(img2_part);
                    img3.CopyTo(img3_part);

                    dstImage3 = new Mat(dstImage.Rows, dstImage.Cols, MatType.CV_8UC3);
                    // The canvas is converted to three channels so that the red text keeps its
                    // colour.
                    Cv2.CvtColor(dstImage, dstImage3, ColorConversionCodes.GRAY2BGR);

                    //范围备注信息
                    Cv2.PutText(dstImage3, remark, new Point(img1_width, dst_height + 30), HersheyFonts.HersheySimplex, 1, Scalar.Red, 2);
                    //保存图片
                    return Cv2.ImWrite(filePath, dstImage3);
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is kept; the original exception's type and stack trace are not
                // passed on.
                throw new System.Exception("拼图出错:" + ex.Message);
            }
            finally
            {
                // 释放 Mat 对象
                img1.Release();
                // The input images are released along with img1, so callers must not use img1 to
                // img3 after this call, whether it succeeds or throws.
                img2.Release();
                img3.Release();
                dstImage3?.Release();
                dstImage?.Release();
            }
        }

        /// <summary>
        /// 多张图片拼接到一起，并添加上备注信息
        /// </summary>
        /// <param name="mats">图片集合</param>
        /// <param name="remark">备注</param>
        /// <param name="filePath">生成文件的完整路劲名，如/root/1.png</param>
        /// <param name="offset">备注信息距离图片底部的距离</param>
        /// <returns></returns>
        public bool WriteImagesToOne(List<Mat> mats, string remark, string filePath, int offset = 50)
        {
            // A null or empty list writes nothing and returns false instead of throwing.
            if (mats == null || mats.Count == 0)
            {
                return false;
            }

            Mat? dst = null;
            Mat? dst3 = null;

            try
            {
                int totalWidth = 0;
                int maxHeight = 0;

                foreach (var mat in mats)
                {
                    totalWidth += mat.Cols;
                    maxHeight = Math.Max(maxHeight, mat.Rows);
                }

                // No strip is added below the images here, so the text is drawn over the image
                // content.
                dst = new Mat(maxHeight, totalWidth, MatType.CV_8UC1, Scalar.Black);
                int dstOffset = 0;
                foreach (var mat in mats)
                {
                    using (Mat matPart = dst[new Rect(dstOffset, 0, mat.Cols, mat.Rows)])
                    {
                        mat.CopyTo(matPart);
                        // Advancing by each image's width places the images left to right with no
                        // gaps.
                        dstOffset += mat.Width;
                    }
                }

                dst3 = new Mat(dst.Rows, dst.Cols, MatType.CV_8UC3);
                Cv2.CvtColor(dst, dst3, ColorConversionCodes.GRAY2BGR);

                // The text baselines sit 150 and 60 pixels above the bottom of the canvas, so with
                // maxHeight 1000 the timestamp is at y 850 and the remark at y 940, both starting
                // 50 pixels from the left edge.
                Cv2.PutText(dst3, $"DateTime: {DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}", new Point(50, maxHeight - 150), HersheyFonts.HersheySimplex, 3, Scalar.Red, 4);
                Cv2.PutText(dst3, remark, new Point(50, maxHeight - 60), HersheyFonts.HersheySimplex, 3, Scalar.Red, 4);

                return Cv2.ImWrite(filePath, dst3);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("拼图出错:" + ex.Message);
            }
            finally
            {
                // Only the working Mats are released here; the Mats in the list stay with the
                // caller.
                dst3?.Release();
                dst?.Release();
            }
        }
    }
}
