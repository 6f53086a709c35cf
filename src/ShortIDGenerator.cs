using System;

namespace MigrationLib
{
    /// <summary>
    /// Computes the 32-bit short ID that stands beside an object's GUID.
    /// </summary>
    internal static class ShortIDGenerator
    {
        /// <summary>
        /// 32-bit FNV-1 hash (multiply, then xor) of the GUID's 16 bytes.
        /// </summary>
        /// <param name="in_guid">GUID to hash</param>
        /// <returns>the short ID</returns>
        internal static uint Compute(Guid in_guid)
        {
            uint hash = 2166136261;
            foreach (byte b in in_guid.ToByteArray())
            {
                hash = unchecked(hash * 16777619) ^ b;
            }
            return hash;
        }
    }
}
