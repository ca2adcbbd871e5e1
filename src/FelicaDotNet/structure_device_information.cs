/*
 * Holds two single-byte fields in declared order; Pack = 1 keeps the struct exactly two bytes long
 * with no padding.
 */
using System.Runtime.InteropServices;

namespace FelicaDotNet
{
    #region public struct structure_device_information

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct structure_device_information
    {
        public byte device_info_type;
        public byte device_info_connect;
    }

    #endregion
}
