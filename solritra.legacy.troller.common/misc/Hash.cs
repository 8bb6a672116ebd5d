using System;
using System.Text;
using System.Security.Cryptography;

namespace solritra.legacy.troller.common.misc
{
    public class Hash
    {
        public Hash()
        {
        }

        public enum HashType
        {
            MD5,
            SHA1,
            SHA256,
            SHA512,
        }


        /// <summary>
        /// Returns the Hash string of the text using one of the given cryptographic providers
        /// </summary>
        /// <param name="text" type="string">Text to hash</param>
        /// <param name="hashType" type="Hash.HashType">Hash Type for hashing</param>
        /// <returns>string</returns>
        public static string GetHash(string text, Hash.HashType hashType)
        {
            // hasher to use
            HashAlgorithm hasher;

            // init the hasher based on well defined types
            switch (hashType)
            {
                case HashType.MD5:
                    hasher = System.Security.Cryptography.MD5.Create();
                    break;

                case HashType.SHA1:
                    hasher = System.Security.Cryptography.SHA1.Create();
                    break;

                case HashType.SHA256:
                    hasher = System.Security.Cryptography.SHA256.Create();
                    break;

                case HashType.SHA512:
                    hasher = System.Security.Cryptography.SHA512.Create();
                    break;

                default:
                    throw new ArgumentException("Invalid hash type", "hashType");
            }

            // convert the text to hash to bytes (having our desired encoding)
            byte[] bytesToHash = Encoding.UTF8.GetBytes(text);

            // compute hash from the bytes of text
            byte[] hashResultBytes;
            using (hasher)
            {
                hashResultBytes = hasher.ComputeHash(bytesToHash);
            }

            // string builder which will have the result hash string
            string hashResultString = string.Empty;

            // convert the result hash bytes to hex string
            foreach (var b in hashResultBytes)
            {
                hashResultString += string.Format("{0:x2}", b);
            }

            // return the hash string
            return hashResultString;
        }
    }
}
