/*
 * Computes a 32-bit FNV-1a hash of a string, XORing in each whole UTF-16 char rather than bytes.
 */
namespace App.Legs
{
    internal sealed class Fnv1aHasher
    {
        internal static uint ComputeHash(string text)
        {
            uint result = 0u;
            // Null text yields 0, while empty text returns the offset basis 2166136261 unchanged.
            if (text != null)
            {
                result = 2166136261u;
                for (int i = 0; i < text.Length; i++)
                {
                    result = ((uint)text[i] ^ result) * 16777619u;
                }
            }
            return result;
        }
    }
}
