/*
 * Produces a hex tag by XOR-folding a message's characters into a copy of the secret key, and
 * checks a tag by folding the same message into the decoded tag and comparing the result with the
 * secret. Because XOR undoes itself, Validate(ComputeHash(m), m) is true. Characters above 255
 * make Convert.ToByte throw OverflowException.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Agilent.Instrumentation.Framework.Core.RedCargoServices
{
    public class Cryptography
    {
        private string m_secretKey;

        public Cryptography(string secretKey)
        {
            m_secretKey = secretKey;
        }

        public string ComputeHash(string message)
        {
            var msgBytes = message.Select(x => Convert.ToByte(x)).ToArray();
            var secretKey = m_secretKey.Select(x => Convert.ToByte(x)).ToArray();

            // i counts down while the message index counts up; with a 4-byte key and a 6-byte
            // message, message bytes 0 to 5 land on key positions 2, 1, 0, 3, 2, 1. An empty key
            // throws DivideByZeroException.
            for (int i = msgBytes.Length; i > 0; i--)
            {
                secretKey[i % secretKey.Length] = (byte)(secretKey[i % secretKey.Length] ^ msgBytes[msgBytes.Length - i]);
            }

            return GetHexStringFromByteArray(secretKey);
        }

        public bool Validate(string key, string message)
        {
            var msgBytes = message.Select(x => Convert.ToByte(x)).ToArray();
            var keyBytes = GetByteArrayFromHexString(key);

            for (int i = msgBytes.Length; i > 0; i--)
            {
                keyBytes[i % keyBytes.Length] = (byte)(keyBytes[i % keyBytes.Length] ^ msgBytes[msgBytes.Length - i]);
            }

            return m_secretKey.SequenceEqual(keyBytes.Select(x => Convert.ToChar(x)));
        }

        public string GetHexStringFromByteArray(byte[] byteArray)
        {
            return string.Join("", byteArray.Select(x => x.ToString("X2")).ToArray());
        }

        public byte[] GetByteArrayFromHexString(string message)
        {
            var bytes = new System.Collections.Generic.List<byte>();

            // Reads two hex digits per byte, so an odd-length string throws at the last Substring.
            for (int i = 0; i < message.Length; i += 2)
            {
                bytes.Add(Convert.ToByte(message.Substring(i, 2), 16));
            }

            return bytes.ToArray();
        }
    }
}
