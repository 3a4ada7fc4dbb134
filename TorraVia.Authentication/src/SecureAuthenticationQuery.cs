namespace TorraVia.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Class to encrypt and decrypt authentication queries
    /// </summary>
    /// <remarks>
    /// AES-256 CBC is used for encryption and decryption algorithm
    /// RSA with PKCS#1 v.1.5 padding is used as key encryption.
    ///
    /// RSA variant is acceptable in terms of cryptographic strength because of small key lifetime
    /// (just during process execution)
    /// </remarks>
    class SecureAuthenticationQuery
    {
        /// <summary>
        /// Base64 AES key and IV of the current exchange, set by GenerateSecureQuery or
        /// DecryptSecureQuery. The parameterless GenerateSecureResponse and DecryptSecureResponse
        /// read them, so one of those two must run first on the same instance.
        /// </summary>
        private string
            m_keyAES,
            m_ivAES;

        #region Private Methods

        #region Serialization Methods

        private string Serialize(object obj)
        {
            // Serializes 'obj' into an xml string.
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The reader wraps the same stream and reads it back as UTF-8, the serializer's
                // default output encoding.
                using (StreamReader streamReader = new StreamReader(memoryStream))
                {
                    DataContractSerializer xs = new DataContractSerializer(obj.GetType());

                    xs.WriteObject(memoryStream, obj);
                    // Rewind so the reader sees what was just written. Without this, ReadToEnd
                    // returns an empty string.
                    memoryStream.Position = 0;

                    return streamReader.ReadToEnd();
                }
            }
        }

        private object Deserialize(string xml, Type toType)
        {
            // Deserializes 'xml' into an object of type 'toType'
            using (Stream stream = new MemoryStream())
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);

                stream.Write(data, 0, data.Length);
                // Rewind after writing, or ReadObject starts at the end of the stream and fails.
                stream.Position = 0;

                DataContractSerializer deserializer = new DataContractSerializer(toType);

                return deserializer.ReadObject(stream);
            }
        }

        #endregion

        #region RSA Methods

        /// <summary>
        /// Generate RSA pair of keys - private and public
        /// </summary>
        /// <param name="publicXMLKeyString">Public key</param>
        /// <param name="privateXMLKeyString">Private key</param>
        public void GenerateRSAKeyStrings(out string publicXMLKeyString, out string privateXMLKeyString)
        {
            // must be 1024 cause PHP
            // we need to put 1024 in php openssl_config.txt configuration file .. 
            // http://stackoverflow.com/questions/9501200/generating-public-and-private-key-with-phpseclib-getting-error-key-too-means-i

            publicXMLKeyString = "";
            privateXMLKeyString = "";

            // Fixed at 1024 bits. A 128-byte RSA block encodes to 172 base64 characters ending in
            // exactly one '=', which is what DecryptSecureQuery splits on.
            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(1024))
            {
                try
                {
                    publicXMLKeyString = RSA.ToXmlString(false);
                    privateXMLKeyString = RSA.ToXmlString(true);
                }
                finally
                {
                    // Keeps the key from being stored in the machine's key container when the
                    // provider is disposed.
                    RSA.PersistKeyInCsp = false;
                }
            }
        }

        private string EncryptWithRSA(string publicXMLKeyString, string plainTextMessage)
        {
            string returnValue = "";

            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
            {
                try
                {
                    RSA.FromXmlString(publicXMLKeyString);

                    // UTF-16 text: a 44-character base64 AES key becomes 88 bytes, within the
                    // 117-byte limit of PKCS#1 v1.5 with a 1024-bit key.
                    byte[] plainText =
                        Encoding.Unicode.GetBytes(plainTextMessage);
                    // false selects PKCS#1 v1.5 padding instead of OAEP. DecryptWithRSA must use
                    // the same setting.
                    byte[] encryptedText = RSA.Encrypt(plainText, false);

                    returnValue = Convert.ToBase64String(encryptedText);
                }
                finally
                {
                    RSA.PersistKeyInCsp = false;
                }
            }

            return returnValue;
        }

        private string DecryptWithRSA(string privateXMLKeyString, string encryptedMessage)
        {
            string returnValue = "";

            using (RSACryptoServiceProvider RSA = new RSACryptoServiceProvider())
            {
                try
                {
                    RSA.FromXmlString(privateXMLKeyString);

                    byte[] encryptedText = Convert.FromBase64String(encryptedMessage);
                    byte[] decryptedBytes = RSA.Decrypt(encryptedText, false);

                    // Must mirror the Encoding.Unicode of EncryptWithRSA, or the key text comes
                    // back garbled.
                    returnValue = Encoding.Unicode.GetString(decryptedBytes);
                }
                finally
                {
                    RSA.PersistKeyInCsp = false;
                }
            }

            return returnValue;
        }

        #endregion

        #region AES Methods

        private void GenerateAESKeyStrings(out string keyString, out string ivString)
        {
            RNGCryptoServiceProvider aesRNG = new RNGCryptoServiceProvider();
            // 32 bytes make a 256-bit key, and the IV is 16 bytes, one AES block. In base64 they
            // are 44 and 24 characters.
            byte[] key = new byte[32];
            byte[] iv = new byte[16];

            aesRNG.GetBytes(key);
            aesRNG.GetBytes(iv);

            keyString = Convert.ToBase64String(key);
            ivString = Convert.ToBase64String(iv);
        }

        private string EncryptWithAES(string keyString, string ivString, string plainTextMessage)
        {
            try
            {
                RijndaelManaged aes = new RijndaelManaged();

                aes.Padding = PaddingMode.PKCS7;
                aes.Mode = CipherMode.CBC;
                aes.KeySize = 256;

                aes.Key = Convert.FromBase64String(keyString);
                aes.IV = Convert.FromBase64String(ivString);

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(
                    memoryStream,
                    encryptor,
                    CryptoStreamMode.Write);

                StreamWriter streamWriter = new StreamWriter(cryptoStream);

                streamWriter.Write(plainTextMessage);

                // Closing the writer flushes it and closes the CryptoStream, which writes the
                // final PKCS7-padded block. Ciphertext is always a multiple of 16 bytes: 100 bytes
                // of text become 112, and 96 bytes also become 112 because a full pad block is
                // added.
                streamWriter.Close();
                cryptoStream.Close();
                aes.Clear();

                // MemoryStream.ToArray still works after the stream is closed, so reading it here
                // is valid.
                return Convert.ToBase64String(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                // Any failure, such as invalid base64 or a key of the wrong length, surfaces as
                // CryptographicException with the original as inner exception.
                throw new CryptographicException("Problem trying to encrypt with AES", e);
            }
        }

        private string DecryptWithAES(string keyString, string ivString, string encryptedMessage)
        {
            try
            {
                RijndaelManaged aes = new RijndaelManaged();

                aes.Padding = PaddingMode.PKCS7;
                aes.Mode = CipherMode.CBC;
                aes.KeySize = 256;

                aes.Key = Convert.FromBase64String(keyString);
                aes.IV = Convert.FromBase64String(ivString);

                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                MemoryStream memoryStream =
                    new MemoryStream(Convert.FromBase64String(encryptedMessage));
                CryptoStream cryptoStream = new CryptoStream(
                    memoryStream,
                    decryptor,
                    CryptoStreamMode.Read);
                StreamReader streamReader = new StreamReader(cryptoStream);
                // ReadToEnd consumes the final block. A wrong key or IV usually shows up here as a
                // padding error.
                string plaintext = streamReader.ReadToEnd();

                streamReader.Close();
                cryptoStream.Close();
                memoryStream.Close();
                aes.Clear();

                return plaintext;
            }
            catch (Exception e)
            {
                throw new CryptographicException("Problem trying to decrypt with AES", e);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Generate a encrypted query using public RSA key
        /// </summary>
        /// <param name="publicXMLKeyString">RSA XML Public Key</param>
        /// <param name="dictionary">list of key-value pairs to encrypt and pass to main routine</param>
        /// <returns>encryptes and base64 encoded query string</returns>
        /// <remarks>
        /// Generates (i) AES temporary key, and (ii) AES temporary IV, AES encoded dictionary.
        /// RSA encodes the AES temporary key and IV, finally combines.
        /// </remarks>
        public string GenerateSecureQuery(string publicXMLKeyString, Dictionary<string, string> dictionary)
        {
            string dictionarySerialized = this.Serialize(dictionary);

            // A fresh key and IV for each query, kept in the fields so the caller can later
            // decrypt the response with the same pair.
            this.GenerateAESKeyStrings(out m_keyAES, out m_ivAES);

            string secureQuery = this.EncryptWithAES(m_keyAES, m_ivAES, dictionarySerialized);
            string rsaKeyAES = this.EncryptWithRSA(publicXMLKeyString, m_keyAES);
            string rsaIVAES = this.EncryptWithRSA(publicXMLKeyString, m_ivAES);

            // No separators: the parts are told apart by the '=' padding that ends each RSA block,
            // so each of those blocks must end in exactly one '='.
            return rsaKeyAES + rsaIVAES + secureQuery;
        }

        /// <summary>
        /// Decrypt an encrypted query using the private RSA key
        /// </summary>
        /// <param name="privateXMLKeyString">Private RSA Key</param>
        /// <param name="encryptedString">The encrypted query</param>
        /// <returns>the decrypted dictionary</returns>
        /// <remarks>
        /// Private key is applied to RSA encrypted AES KEY and AES IV 
        /// Results is then sent though AES decoder.
        /// (encoding done in reverse.
        /// </remarks>
        public Dictionary<string, string> DecryptSecureQuery(string privateXMLKeyString, string encryptedString)
        {
            // extract the parts we need
            int posEncryptSinglePacketAESFirst = encryptedString.IndexOf('=');
            // Base64 uses '=' only as trailing padding, so the first two '=' end the key block and
            // the IV block. A 256-byte block from a 2048-bit key ends in "==" and would be cut in
            // the wrong place.
            int posEncryptSinglePacketAESSecond = encryptedString.IndexOf('=', posEncryptSinglePacketAESFirst + 1);

            string encryptSinglePacketAESKey = encryptedString.Substring(
                                                   0,
                                                   posEncryptSinglePacketAESFirst + 1);
            // The length is second minus first, so the IV block runs from just after the first '='
            // up to and including the second.
            string encryptSinglePacketAESIV = encryptedString.Substring(
                                                  posEncryptSinglePacketAESFirst + 1,
                                                  posEncryptSinglePacketAESSecond - posEncryptSinglePacketAESFirst);

            string encryptSinglePacketDictionary =
                encryptedString.Substring(posEncryptSinglePacketAESSecond + 1);

            // Stored in the fields so GenerateSecureResponse can answer with the same key and IV.
            m_keyAES = this.DecryptWithRSA(privateXMLKeyString, encryptSinglePacketAESKey);
            m_ivAES = this.DecryptWithRSA(privateXMLKeyString, encryptSinglePacketAESIV);

            string dictionarySerialized = this.DecryptWithAES(
                m_keyAES,
                m_ivAES,
                encryptSinglePacketDictionary);

            // The serializer throws if the XML does not describe a Dictionary<string, string>.
            return this.Deserialize(
                dictionarySerialized,
                typeof(Dictionary<string, string>)) as Dictionary<string, string>;
        }

        /// <summary>
        /// Generate a return message using the aes keys that intialized the secure query
        /// </summary>
        /// <param name="dictionary">return dictionary to be encrypted</param>
        /// <returns></returns>
        public string GenerateSecureResponse(Dictionary<string, string> dictionary)
        {
            // DecryptSecureQuery or GenerateSecureQuery must run first on this instance. Otherwise
            // the fields are null and encryption throws.
            return this.GenerateSecureResponse(m_keyAES, m_ivAES, dictionary);
        }

        /// <summary>
        /// Generate a return message using the given AES keys
        /// </summary>
        /// <param name="keyString">base64 encoded string of AES key</param>
        /// <param name="ivString">base64 encodedf string of AES IV</param>
        /// <param name="dictionary">return dictionary to be encrypted</param>
        /// <returns></returns>
        public string GenerateSecureResponse(
            string keyString,
            string ivString,
            Dictionary<string, string> dictionary)
        {
            string dictionarySerialized = this.Serialize(dictionary);

            // Unlike the query, the response carries no RSA part, so the receiver must already
            // hold the key and IV.
            return this.EncryptWithAES(keyString, ivString, dictionarySerialized);
        }

        /// <summary>
        /// Decrypt a return message using the aes keys that intiated the secure query
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> DecryptSecureResponse(string encryptedString)
        {
            return this.DecryptSecureResponse(m_keyAES, m_ivAES, encryptedString);
        }

        /// <summary>
        /// Decrypt a return message using the given AES keys
        /// </summary>
        /// <param name="keyString">base64 encoded string of AES key</param>
        /// <param name="ivString">base64 encodedf string of AES IV</param>
        /// <returns></returns>
        public Dictionary<string, string> DecryptSecureResponse(
            string keyString,
            string ivString,
            string encryptedString)
        {
            string dictionarySerialized = this.DecryptWithAES(keyString, ivString, encryptedString);

            return this.Deserialize(
                dictionarySerialized,
                typeof(Dictionary<string, string>)) as Dictionary<string, string>;
        }
    }
}
