/*
 * Adds IsEmpty, which treats an address as empty when both street lines are blank.
 */
namespace Protocol.Data
{
    using System;

    public static class Extensions
    {
        /// <summary>
        /// Only the two street lines count. An address with City set, AddressLine1 "  " and
        /// AddressLine2 "" is empty, because Trim reduces both lines to "". Both lines must be
        /// non-null, since Trim is called on them.
        /// </summary>
        public static bool IsEmpty(this Address address)
        {
            return (string.IsNullOrEmpty(address.AddressLine1.Trim()) && string.IsNullOrEmpty(address.AddressLine2.Trim()));
        }
    }
}
