/*
 * Encrypts data by pairing a fresh 128-bit symmetric key with RSA, and signs and verifies bytes,
 * text and XML with an RSA key given as an XML key string. EncryptBytes encrypts the payload with
 * a newly generated key and IV. It RSA-encrypts a 48-byte header, made of the MD5 digest of that
 * ciphertext followed by the key and IV, and returns the header followed by the ciphertext.
 * DecryptBytes splits these apart and checks the digest before decrypting. Each symmetric step
 * first tries the managed Rijndael implementation and falls back to the AES provider if it throws.
 * Every operation obtains its RSA provider through CreateRsa.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;

namespace A
{
    public class HybridCipher
    {
        private const int DigestLength = 16;

        /// <summary>
        /// DecryptBytes assumes the RSA block is exactly this long, which is the output size of a
        /// 1024-bit key; with a key of another size the split into header and ciphertext would not
        /// line up.
        /// </summary>
        private const int EncryptedHeaderLength = 128;

        private const int KeyLength = 16;

        private const int IvLength = 16;

        private const int KeyAndIvLength = 32;

        /// <summary>
        /// RSA plaintext size: 16-byte digest plus 32 bytes of key and IV gives 48.
        /// </summary>
        private const int HeaderLength = 48;

        private const int SymmetricKeyBits = 128;

        public static string EncryptString(string text, string keyXml)
        {
            // Text is encoded as UTF-16 little-endian before encryption, and DecryptString decodes
            // it the same way.
            return Convert.ToBase64String(EncryptBytes(new UnicodeEncoding().GetBytes(text), keyXml));
        }

        public static string EncryptToBase64(byte[] data, string keyXml)
        {
            return Convert.ToBase64String(EncryptBytes(data, keyXml));
        }

        /// <summary>
        /// Tries three ways to load the key: a provider using the machine key store, then a default
        /// provider, then one bound to a named key container. Only an exception from the last
        /// attempt reaches the caller.
        /// </summary>
        private static RSACryptoServiceProvider CreateRsa(string keyXml)
        {
            RSACryptoServiceProvider rsacryptoServiceProvider = null;
            try
            {
                rsacryptoServiceProvider = new RSACryptoServiceProvider(new CspParameters
                {
                    Flags = (CspProviderFlags.UseMachineKeyStore)
                });
                rsacryptoServiceProvider.FromXmlString(keyXml);
            }
            catch
            {
                try
                {
                    rsacryptoServiceProvider = new RSACryptoServiceProvider();
                    rsacryptoServiceProvider.FromXmlString(keyXml);
                }
                catch
                {
                    rsacryptoServiceProvider = new RSACryptoServiceProvider(new CspParameters
                    {
                        KeyContainerName = StringTable.Get(6718)
                    });
                    rsacryptoServiceProvider.FromXmlString(keyXml);
                }
            }
            return rsacryptoServiceProvider;
        }

        public static byte[] EncryptBytes(byte[] data, string keyXml)
        {
            byte[] array;
            byte[] array2;
            try
            {
                // If Rijndael throws, AES encrypts the same data with a key of its own, so array
                // always holds the key and IV of the ciphertext actually returned.
                array2 = EncryptWithRijndael(data, out array);
            }
            catch
            {
                array2 = EncryptWithAes(data, out array);
            }
            // The digest covers the ciphertext rather than the plaintext, so tampering can be
            // detected before any decryption is attempted.
            byte[] array3 = ComputeDigest(array2);
            byte[] array4 = new byte[array.Length + array3.Length];
            array3.CopyTo(array4, 0);
            array.CopyTo(array4, array3.Length);
            // The false argument selects PKCS#1 v1.5 padding. For 100 bytes of plaintext, the
            // symmetric ciphertext pads to 112 bytes, so with a 1024-bit key the output is 128 +
            // 112 = 240 bytes.
            byte[] sourceArray = CreateRsa(keyXml).Encrypt(array4, false);
            byte[] array5 = new byte[sourceArray.Length + array2.Length];
            sourceArray.CopyTo(array5, 0);
            array2.CopyTo(array5, sourceArray.Length);
            return array5;
        }

        public static string DecryptString(string text, string keyXml)
        {
            byte[] array = DecryptBytes(Convert.FromBase64String(text), keyXml);
            // A one-element char array holds '\0', so only trailing null characters are trimmed
            // from the decoded text.
            char[] trimChars = new char[1];
            return new UnicodeEncoding().GetString(array).TrimEnd(trimChars);
        }

        public static byte[] DecryptBytes(byte[] data, string keyXml)
        {
            // At least one byte of ciphertext must follow the 128-byte header; shorter input is
            // rejected before RSA is used.
            if (data.Length <= 128)
            {
                throw new Exception(StringTable.Get(6743));
            }
            byte[] array = new byte[128];
            for (int i = 0; i < 128; i++)
            {
                array[i] = data[i];
            }
            byte[] array2 = CreateRsa(keyXml).Decrypt(array, false);
            // Decrypted header layout: bytes 0 to 15 hold the MD5 digest, and bytes 16 to 47 hold
            // the key followed by the IV.
            byte[] array3 = new byte[16];
            for (int j = 0; j < 16; j++)
            {
                array3[j] = array2[j];
            }
            byte[] array4 = new byte[32];
            for (int k = 0; k < 32; k++)
            {
                array4[k] = array2[k + 16];
            }
            int num = data.Length - 128;
            byte[] array5 = new byte[num];
            for (int l = 0; l < num; l++)
            {
                array5[l] = data[l + 128];
            }
            byte[] array6 = ComputeDigest(array5);
            // One mismatched byte aborts with an exception; decryption runs only when all 16 bytes
            // match.
            for (int m = 0; m < 16; m++)
            {
                if (array6[m] != array3[m])
                {
                    throw new Exception(StringTable.Get(6774));
                }
            }
            byte[] result;
            try
            {
                // Rijndael with its default 128-bit block and AES read the same format, so either
                // branch can decrypt what either encrypt branch wrote. Only the second failure is
                // reported, with its message appended.
                result = DecryptWithRijndael(array5, array4);
            }
            catch
            {
                try
                {
                    result = DecryptWithAes(array5, array4);
                }
                catch (Exception ex)
                {
                    throw new Exception(StringTable.Get(6829) + ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Signs the whole document with the RSA key and returns it with the enveloped signature.
        /// </summary>
        public static string SignXml(string xml, string keyXml)
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // Keeping whitespace makes the signed text match the text that is returned.
            document.PreserveWhitespace = true;
            document.LoadXml(xml);
            SignedXml signedXml = new SignedXml(document);
            signedXml.SigningKey = CreateRsa(keyXml);
            // An empty URI references the whole document. The enveloped transform leaves the
            // Signature element out of the digest, which is why that element can be appended to
            // the root afterwards.
            Reference reference = new Reference(string.Empty);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document.OuterXml;
        }

        public static string SignStringMd5(string text, string keyXml)
        {
            return Convert.ToBase64String(SignMd5(new UnicodeEncoding().GetBytes(text), keyXml));
        }

        public static byte[] SignMd5(byte[] data, string keyXml)
        {
            // The signature is computed over the MD5 hash of the bytes; Verify with useSha1 false
            // checks this form.
            return CreateRsa(keyXml).SignData(data, new MD5CryptoServiceProvider());
        }

        public static string SignStringSha1(string text, string keyXml)
        {
            return Convert.ToBase64String(SignSha1(new UnicodeEncoding().GetBytes(text), keyXml));
        }

        public static byte[] SignSha1(byte[] data, string keyXml)
        {
            return CreateRsa(keyXml).SignData(data, new SHA1CryptoServiceProvider());
        }

        public static bool VerifyString(bool useSha1, string text, string signature, string keyXml)
        {
            byte[] data = new UnicodeEncoding().GetBytes(text);
            return Verify(useSha1, data, signature, keyXml);
        }

        public static bool Verify(bool useSha1, byte[] data, string signature, string keyXml)
        {
            RSACryptoServiceProvider rsacryptoServiceProvider = CreateRsa(keyXml);
            byte[] rgbSignature = Convert.FromBase64String(signature);
            bool result = false;
            // Only failures inside VerifyData turn into false; a key that CreateRsa cannot load,
            // or a signature that is not Base64, throws from the lines above.
            try
            {
                // useSha1 must match the signing method, SignSha1 or SignMd5, or the check fails.
                result = (useSha1 ? rsacryptoServiceProvider.VerifyData(data, new SHA1CryptoServiceProvider(), rgbSignature) : rsacryptoServiceProvider.VerifyData(data, new MD5CryptoServiceProvider(), rgbSignature));
            }
            catch (Exception)
            {
            }
            return result;
        }

        private static byte[] EncryptWithRijndael(byte[] data, out byte[] keyAndIv)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            rijndaelManaged.KeySize = 128;
            rijndaelManaged.GenerateKey();
            rijndaelManaged.GenerateIV();
            byte[] array2;
            byte[] key = rijndaelManaged.Key;
            byte[] iV = rijndaelManaged.IV;
            keyAndIv = new byte[key.Length + iV.Length];
            key.CopyTo(keyAndIv, 0);
            // The IV is copied at offset iV.Length, which is 16, the same as the key length here.
            // The key fills bytes 0 to 15 and the IV bytes 16 to 31.
            iV.CopyTo(keyAndIv, iV.Length);
            ICryptoTransform transform = rijndaelManaged.CreateEncryptor(key, iV);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            // FlushFinalBlock writes the padded last block; reading the memory stream before this
            // call would miss it.
            cryptoStream.FlushFinalBlock();
            array2 = memoryStream.ToArray();
            cryptoStream.Close();
            memoryStream.Close();
            return array2;
        }

        private static byte[] EncryptWithAes(byte[] data, out byte[] keyAndIv)
        {
            AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider();
            aesCryptoServiceProvider.KeySize = 128;
            aesCryptoServiceProvider.GenerateKey();
            aesCryptoServiceProvider.GenerateIV();
            byte[] array2;
            byte[] key = aesCryptoServiceProvider.Key;
            byte[] iV = aesCryptoServiceProvider.IV;
            keyAndIv = new byte[key.Length + iV.Length];
            key.CopyTo(keyAndIv, 0);
            iV.CopyTo(keyAndIv, iV.Length);
            ICryptoTransform transform = aesCryptoServiceProvider.CreateEncryptor(key, iV);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
            cryptoStream.Write(data, 0, data.Length);
            cryptoStream.FlushFinalBlock();
            array2 = memoryStream.ToArray();
            cryptoStream.Close();
            memoryStream.Close();
            return array2;
        }

        private static byte[] DecryptWithRijndael(byte[] data, byte[] keyAndIv)
        {
            RijndaelManaged rijndaelManaged = new RijndaelManaged();
            // Splits the 32 bytes back into the 16-byte key and the 16-byte IV, in the order the
            // encrypt methods wrote them.
            byte[] array = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                array[i] = keyAndIv[i];
            }
            byte[] array2 = new byte[16];
            for (int j = 0; j < 16; j++)
            {
                array2[j] = keyAndIv[j + 16];
            }
            ICryptoTransform transform = rijndaelManaged.CreateDecryptor(array, array2);
            MemoryStream stream = new MemoryStream(data);
            CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Read);
            MemoryStream memoryStream = new MemoryStream();
            // CopyTo runs decryption to the end, so a wrong key or bad padding surfaces here as an
            // exception. DecryptBytes relies on that exception to try the other implementation.
            cryptoStream.CopyTo(memoryStream);
            cryptoStream.Close();
            stream.Close();
            return memoryStream.ToArray();
        }

        private static byte[] DecryptWithAes(byte[] data, byte[] keyAndIv)
        {
            AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider();
            byte[] array = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                array[i] = keyAndIv[i];
            }
            byte[] array2 = new byte[16];
            for (int j = 0; j < 16; j++)
            {
                array2[j] = keyAndIv[j + 16];
            }
            ICryptoTransform transform = aesCryptoServiceProvider.CreateDecryptor(array, array2);
            MemoryStream stream = new MemoryStream(data);
            CryptoStream cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Read);
            MemoryStream memoryStream = new MemoryStream();
            cryptoStream.CopyTo(memoryStream);
            cryptoStream.Close();
            stream.Close();
            return memoryStream.ToArray();
        }

        private static byte[] ComputeDigest(byte[] data)
        {
            byte[] result;
            try
            {
                MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider();
                result = md5CryptoServiceProvider.ComputeHash(data);
            }
            catch
            {
                // If the MD5 provider cannot be used, the CNG implementation computes the same
                // 16-byte digest.
                MD5Cng rd = new MD5Cng();
                result = rd.ComputeHash(data);
            }
            return result;
        }
    }
}
