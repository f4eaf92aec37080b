/*
 * Checks the shape of generated ids and names, fixed digests and Base64, DES string and file round
 * trips, and thumbnail scaling. Expected strings are compared exactly, so any change to a key,
 * salt or encoding shows up here.
 */
using Cloud.Public.Helper;
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Cloud.Public.Tests
{
    // 任务 6: 编号与摘要; 任务 7: DES; 任务 10: 缩略图
    public class HelperTests
    {
        [Fact]
        public void IdsHaveTheirShapes()
        {
            string yy = DateTime.Now.ToString("yy");
            // Many ids are drawn so that variation in the digits after the two-digit year is
            // checked.
            for (int i = 0; i < 200; i++)
            {
                string id = CloudHelper.NewId();
                Assert.Matches("^" + yy + "[0-9]{17}$", id);
                Assert.StartsWith(yy, CloudHelper.NewId2().ToString());
            }
            // TempName is TEMP, then the date as yyyyMMdd, then 19 digits.
            Assert.Matches("^TEMP" + DateTime.Now.ToString("yyyyMMdd") + "[0-9]{19}$", CloudHelper.TempName());
            Assert.Matches("^[0-9]{14,21}$", CloudHelper.DateTimestamp2());
            Assert.True(Guid.TryParse(CloudHelper.NewGuid(), out _));
            Assert.NotEqual(GuidHelper.ID(), GuidHelper.ID());
        }

        [Fact]
        public void HashesAndBase64()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Helper.Encrypt32("abc"));
            string dbKey = MD5Helper.Encrypt32("cloud_base");
            // GetMd5KeyDb hashes the database key followed by the value, and the static helper and
            // CloudParamEntity agree.
            Assert.Equal(MD5Helper.Encrypt32(dbKey + "x"), MD5Helper.GetMd5KeyDb("x"));
            Assert.Equal(MD5Helper.Encrypt32(dbKey + "x"), new CloudParamEntity().GetMd5KeyDb("x"));
            // SHA1 and MD5 digests come back Base64-encoded: 28 and 24 characters for 20 and 16
            // bytes.
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", DESHelper.EncryptToSHA1("abc"));
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", DESHelper.EncryptToMD5("abc"));
            Assert.Equal("aGVsbG8=", "hello".StringToBase64());
            Assert.Equal("hello", "aGVsbG8=".Base64ToString());
            // Empty and null inputs both give an empty string.
            Assert.Equal("", "".Base64ToString());
            Assert.Equal("", ((string)null).StringToBase64());
        }

        [Fact]
        public void DesRoundTripsStringsAndFiles()
        {
            // Base64 中的 '+' 写成 '_'
            string secret = DESHelper.Encrypt("订单 12");
            Assert.Equal("PdUnast1l88k_JG2uaNRDP==", secret);
            Assert.Equal("订单 12", DESHelper.Decrypt(secret));
            string s;
            Assert.True(DESHelper.TryDecrypt(secret, out s));
            Assert.Equal("订单 12", s);
            // On failure TryDecrypt returns false and hands back the input unchanged.
            Assert.False(DESHelper.TryDecrypt("not secret", out s));
            Assert.Equal("not secret", s);
            // 含 '_' 而无法解密的字符串原样返回,不算成功
            Assert.False(DESHelper.TryDecrypt("not_secret", out s));
            Assert.Equal("not_secret", s);
            // An explicit key gives a different ciphertext, and the five-character key short
            // throws.
            Assert.NotEqual(secret, DESHelper.Encrypt("订单 12", "12345678"));
            Assert.ThrowsAny<Exception>(() => DESHelper.Encrypt("x", "short"));

            string file = Path.GetTempFileName();
            File.WriteAllText(file, "file body");
            // EncryptFile rewrites the file in place, and DecryptFile writes the plain text to the
            // second path.
            DESHelper.EncryptFile(file);
            Assert.NotEqual("file body", File.ReadAllText(file));
            DESHelper.DecryptFile(file, file + ".out");
            Assert.Equal("file body", File.ReadAllText(file + ".out"));
            Assert.Throws<FileNotFoundException>(() => DESHelper.DecryptFile(file + ".none"));
        }

        [Fact]
        public void SaveThumbScalesToTheGivenSide()
        {
            string src = Path.GetTempFileName() + ".png", dst = Path.GetTempFileName() + ".jpg";
            using (var bmp = new Bitmap(40, 20))
            {
                bmp.Save(src, System.Drawing.Imaging.ImageFormat.Png);
            }
            // A width of 10 for a 40 by 20 image keeps the 2:1 ratio, giving 10 by 5, and the .jpg
            // target is saved as JPEG.
            ImageHelper.SaveThumb(src, dst, 10, 0);
            using (var img = Image.FromFile(dst))
            {
                Assert.Equal(new Size(10, 5), img.Size);
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, img.RawFormat);
            }
            using (var img = Image.FromFile(src))
            {
                // Zero for both sides keeps the original size.
                ImageHelper.SaveThumb(img, dst, 0, 0);
            }
            using (var img = Image.FromFile(dst))
            {
                Assert.Equal(new Size(40, 20), img.Size);
            }
        }
    }
}
