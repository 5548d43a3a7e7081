/*
 * Tests Encrypt. encryptchar and unencryptchar must round-trip only when given the same key and
 * must refuse an empty key. readCertificate must read ClientCert.cer from the base directory and
 * report an error once that file is gone.
 */
using System;
using System.IO;
using GoldTrade.Common;
using Xunit;

namespace GoldTrade.Common.Tests
{
    public class EncryptTests
    {
        [Fact]
        public void BankEncryptionRoundTripsWithTheSameKeyOnly()
        {
            string plain = "6222020200001234|100.00|";
            string cipher, back;

            Assert.Equal(0, Encrypt.encryptchar(plain, plain.Length, "K3y", out cipher));
            Assert.False(string.IsNullOrEmpty(cipher));
            Assert.NotEqual(plain, cipher);

            Assert.Equal(0, Encrypt.unencryptchar(cipher, cipher.Length, "K3y", out back));
            Assert.Equal(plain, back);

            // The return code is not checked here. Only the output must differ from the plain text
            // when the key is wrong.
            Encrypt.unencryptchar(cipher, cipher.Length, "other", out back);
            Assert.NotEqual(plain, back);
        }

        [Fact]
        public void BankEncryptionRefusesAnEmptyKey()
        {
            string cipher;
            // An empty key gives a non-zero result and leaves the output as an empty string.
            Assert.NotEqual(0, Encrypt.encryptchar("6222", 4, "", out cipher));
            Assert.Equal("", cipher);
        }

        [Fact]
        public void ReadCertificateReadsTheCertificateFile()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClientCert.cer");
            string content, error;

            File.WriteAllText(path, "CERT-CONTENT");
            try
            {
                // CertsHelper reads ClientCert.cer from the base directory. After the delete in
                // the finally block, the same call must fail and fill in the error text.
                Assert.True(Encrypt.readCertificate("", out content, out error));
                Assert.Equal("CERT-CONTENT", content);
            }
            finally
            {
                File.Delete(path);
            }

            Assert.False(Encrypt.readCertificate("", out content, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
