using System;

namespace Cyritor.Helper
{
    public static class IfcGuid
    {
        private const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// <summary>
        /// The 22-character IFC form of a GUID: its 128 bits, most significant first, as one
        /// 2-bit and twenty-one 6-bit digits.
        /// </summary>
        public static string ToIfcGuid(Guid guid)
        {
            var hex = guid.ToString("N");
            var high = Convert.ToUInt64(hex.Substring(0, 16), 16);
            var low = Convert.ToUInt64(hex.Substring(16), 16);
            var chars = new char[22];
            for (var i = 21; i >= 0; i--)
            {
                chars[i] = Digits[(int)(low & 63)];
                low = (low >> 6) | (high << 58);
                high >>= 6;
            }
            return new string(chars);
        }
    }
}
