using System.Runtime.InteropServices;

namespace Localization
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    class StringTable
    {
        internal static byte[] encodedBytes = { 132, 152, 236, 254, 193, 218, 192, 201, 130, 218, 207, 212, 134, 203, 205, 206, 223, 155, 204, 214, 158, 204, 221, 203, 215, 147, 201, 222, 195, 197, 148, 214, 226, 234, 230, 238, 235, 252, 172, 239, 231, 229, 239, 243, 227, 184, 203, 245, 238, 242, 245, 240, 228, 250, 188, 222, 231, 225, 230, 244, 229, 210, 236, 244, 135, 155, 132, 140, 157, 192, 163, 157, 150, 138, 141, 136, 156, 130, 167, 144, 136, 141, 157, 138, 197, 156, 147, 144, 130, 156, 158, 148, 152, 131, 219, 152, 171, 162, 166, 190, 167, 161, 168, 162, 181, 237, 184, 160, 171, 171 };
        /// <summary>
        /// One slot per getter. A null slot means that text has not been decoded yet, so Decode
        /// runs only on the first call.
        /// </summary>
        internal static string[] cache = new string[6];
        static string Decode(int index, int offset, int count)
        {
            string text = System.Text.Encoding.UTF8.GetString(encodedBytes, offset, count);
            cache[index] = text;
            return text;
        }
        public static string GetText0()
        {
            return cache[0] ?? Decode(0, 0, 0);
        }
        public static string GetText1()
        {
            // The offset and count ranges sit back to back: each one starts where the previous one
            // ends.
            return cache[1] ?? Decode(1, 0, 3);
        }
        public static string GetText2()
        {
            return cache[2] ?? Decode(2, 3, 43);
        }
        public static string GetText3()
        {
            return cache[3] ?? Decode(3, 46, 15);
        }
        public static string GetText4()
        {
            return cache[4] ?? Decode(4, 61, 8);
        }
        public static string GetText5()
        {
            return cache[5] ?? Decode(5, 69, 41);
        }

        /// <summary>
        /// Runs once before any getter reads the array, XORing each byte with its own index and
        /// 170. Applying it a second time would bring back the stored values.
        /// </summary>
        static StringTable()
        {
            for (int i = 0; i < encodedBytes.Length; ++i)
            {
                encodedBytes[i] = (byte)(encodedBytes[i] ^ i ^ 170);
            }
        }
    }
}
