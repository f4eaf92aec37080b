/*
 * Redraws an image at a target size with bicubic interpolation on a white canvas and saves it as
 * JPEG at quality 90. Both methods fill a missing dimension from the source's aspect ratio, then
 * stretch the source to exactly width by height, so giving both can change the proportions.
 * SaveThumb takes a path or an Image object; SaveImage does the same work from a stream.
 */
using System;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;

namespace Cloud.Public
{
    public class ImageHelper
    {
        /// <summary>
        /// 缩略图
        /// </summary>
        /// <param name="srcPath">原文件路径</param>
        /// <param name="newUrl">新文件路径</param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static void SaveThumb(string srcPath, string newUrl, int width, int height)
        {
            // Image.FromFile keeps srcPath locked until this using block ends, so writing the
            // thumbnail over the same path fails.
            using (System.Drawing.Image source = System.Drawing.Image.FromFile(srcPath))
            {
                SaveThumb(source, newUrl, width, height);
            }
        }
        /// <summary>
        /// 缩略图
        /// </summary>
        /// <param name="source">原文件对象</param>
        /// <param name="path">保存路径</param>
        /// <param name="width">文件大小</param>
        /// <param name="height">文件大小</param>
        public static void SaveThumb(System.Drawing.Image source, string path, int width, int height)
        {
            // 设置 原图片 对象的 EncoderParameters 对象   
            EncoderParameters parameters = new EncoderParameters();
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 90L);
            ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            ImageCodecInfo jpegEncoder = null;
            for (int i = 0; i < encoders.Length; i++)
            {
                // The encoder is matched on the exact FormatDescription "JPEG". If none matches,
                // jpegEncoder stays null and the Save call below cannot encode.
                if (encoders[i].FormatDescription.Equals("JPEG"))
                {
                    jpegEncoder = encoders[i];
                    break;
                }
            }
            // Zero or negative values mean "derive this one". When both are missing the source
            // size is kept. When one is missing it is scaled from the other with integer math: an
            // 800x600 source with width 200 and height 0 gives height 600*200/800 = 150.
            if (height <= 0 && width <= 0)
            {
                //原先尺寸
                height = source.Height;
                width = source.Width;
            }
            else if (height <= 0)
            {
                // Multiplying before dividing keeps precision, and the result is truncated: a
                // 333x250 source at width 100 gives 25000/333 = 75.
                height = source.Height * width / source.Width;
            }
            else if (width <= 0)
            {
                width = source.Width * height / source.Height;
            }
            // 新建一个 Bitmap 对象   
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                // 创建 Graphics 对象   
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // 使用 HighQualityBicubic 插补模式, 重绘 原图指定大小的图片到 新的 bitmap 对象上   
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    // 以白色背景填充整个绘图面   
                    g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);
                    // 以指定大小绘制图片。  
                    g.DrawImage(source, 0, 0, width, height);
                }
                // Output is always JPEG, whatever extension the path has.
                bitmap.Save(path, jpegEncoder, parameters);
            }
        }

        /// <summary>
        /// Stream version of SaveThumb with the same sizing and encoding. width and height default
        /// to 0, so leaving them out keeps the source size. The stream must hold image data from
        /// its current position and stay open while sourceBitmap exists.
        /// </summary>
        private static void SaveImage(Stream stream, string path, int width = 0, int height = 0)
        {
            // 设置 原图片 对象的 EncoderParameters 对象   
            EncoderParameters parameters = new EncoderParameters();
            parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 90L);
            ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            ImageCodecInfo jpegEncoder = null;
            for (int i = 0; i < encoders.Length; i++)
            {
                if (encoders[i].FormatDescription.Equals("JPEG"))
                {
                    jpegEncoder = encoders[i];
                    break;
                }
            }

            using (Bitmap sourceBitmap = new Bitmap(stream))
            {
                if (height <= 0 && width <= 0)
                {
                    height = sourceBitmap.Height;
                    width = sourceBitmap.Width;
                }
                else if (height <= 0)
                {
                    // Same integer scaling as SaveThumb: a 1000x500 stream image with width 300
                    // gives height 500*300/1000 = 150.
                    height = sourceBitmap.Height * width / sourceBitmap.Width;
                }
                else if (width <= 0)
                {
                    width = sourceBitmap.Width * height / sourceBitmap.Height;
                }


                // 新建一个 Bitmap 对象   
                using (Bitmap bitmap = new Bitmap(width, height))
                {
                    // 创建 Graphics 对象   
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // 使用 HighQualityBicubic 插补模式   
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        // 以白色背景填充整个绘图面   
                        g.FillRectangle(System.Drawing.Brushes.White, 0, 0, width, height);
                        // 重绘 原图指定大小的图片到 新的 bitmap 对象上   
                        g.DrawImage(sourceBitmap, 0, 0, width, height);
                    }
                    bitmap.Save(path, jpegEncoder, parameters);
                }
            }
        }
    }
}
