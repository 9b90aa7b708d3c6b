using System;
using System.Text;

namespace Assets.Scripts.Utilities
{
    /// <summary>
    /// Encryption of the save text: a marker and the text, XOR-ed with a key, in Base64. Decrypt
    /// throws on text that Crypt did not make.
    /// </summary>
    public static class StringUtil
    {
        private const string Marker = "JBS1:";
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("JellyBallSave");

        public static string Crypt(string text)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(Marker + text)));
        }

        public static string Decrypt(string text)
        {
            var plain = Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text)));
            if (!plain.StartsWith(Marker, StringComparison.Ordinal))
                throw new FormatException("The text was not made by Crypt");
            return plain.Substring(Marker.Length);
        }

        private static byte[] Xor(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
                data[i] ^= Key[i % Key.Length];
            return data;
        }
    }
}
