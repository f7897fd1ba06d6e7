using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using VeltaLio.Security;
using VeltaLio.Serialization;
using VeltaLio.Utils;
using Xunit;

namespace VeltaLio.Tests.Foundations
{
    public class UtilityTests
    {
        [Fact]
        public void GZipRoundTripAndMd5Integrity()
        {
            var data = Encoding.UTF8.GetBytes(new string('a', 1000));
            var packed = FileHelper.GZipCompress(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, FileHelper.GZipDecompress(packed));

            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, data);
            var md5 = MD5.Create().ComputeHash(data);
            Assert.True(FileHelper.CheckFileIntegrity(file, data.Length, md5));
            md5[0] ^= 1;
            Assert.False(FileHelper.CheckFileIntegrity(file, data.Length, md5));
        }

        [Fact]
        public void AesEncryptDecryptAndRsaSignVerify()
        {
            var key = CryptoService.GenerateRandom(32);
            var iv = CryptoService.GenerateRandom(16);
            var plain = Encoding.UTF8.GetBytes("secret");
            var cipher = CryptoService.Encrypt(AlgorithmNames.Symmetric.Aes, CipherMode.CBC, PaddingMode.PKCS7, plain, key, iv);
            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, CryptoService.Decrypt(AlgorithmNames.Symmetric.Aes, CipherMode.CBC, PaddingMode.PKCS7, cipher, key, iv));

            using var rsa = RSA.Create();
            var signature = CryptoService.Sign(rsa, AlgorithmNames.Hash.SHA256, plain);
            Assert.True(CryptoService.VerifySignature(rsa, AlgorithmNames.Hash.SHA256, plain, signature));
            Assert.False(CryptoService.VerifySignature(rsa, AlgorithmNames.Hash.SHA256, Encoding.UTF8.GetBytes("other"), signature));
        }

        [Fact]
        public async Task FileWatcherTaskFaultsWhenTheFileIsMissing()
        {
            var missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            await Assert.ThrowsAsync<FileNotFoundException>(() => new FileWatcher().StartWatch(missing));
        }

        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void JsonAndXmlRoundTrip()
        {
            var sample = new Sample { Name = "x", Count = 3 };
            var fromJson = Json.Deserialize<Sample>(Json.Serialize(sample));
            var fromXml = Xml.Deserialize<Sample>(Xml.Serialize(sample));
            Assert.Equal(("x", 3), (fromJson.Name, fromJson.Count));
            Assert.Equal(("x", 3), (fromXml.Name, fromXml.Count));
        }
    }
}
