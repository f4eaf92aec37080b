/*
 * Produces uppercase hexadecimal MD5 digests of UTF-8 text, with an optional CloudHelper.DbKey()
 * prefix.
 */
using System.Security.Cryptography;
using System.Text;

namespace Cloud.Public.Helper
{
    public static class MD5Helper
    {
        /// <summary>
        /// Each of the 16 digest bytes becomes two uppercase hex digits through "X2", giving a
        /// 32-character string; for example, byte 10 becomes "0A".
        /// </summary>
        public static string Encrypt32(string password)
        {
            string pwd = "";
            //1.创建MD5加密服务对象 
            MD5 md5 = MD5.Create();
            //2.将数据转换成字节数组 
            byte[] buffer = Encoding.UTF8.GetBytes(password);
            //3.调用ComputeHash方法进行加密
            byte[] newBuffer = md5.ComputeHash(buffer);
            md5.Dispose();
            //    4.取出结果，将字节转换为字符 
            for (int i = 0; i < newBuffer.Length; i++)
            {
                //参数X2表示该字节转换为两位十六进制
                pwd += newBuffer[i].ToString("X2");
            }
            return pwd;
        }
        /// <summary>
        /// 通用标准加密 仅限 webapi内的方法使用
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetMd5KeyDb(string str)
        {
            // DbKey() and str are joined with no separator before hashing.
            return Encrypt32(CloudHelper.DbKey() + str).ToUpper();
        }
    }
}
