/*
 * Pairs an unmanaged pointer to a system code with a one-byte time slot.
 */
using System;

namespace FelicaDotNet
{
    #region public struct structure_polling

    public struct structure_polling
    {
        public IntPtr system_code;
        public byte time_slot;
    }

    #endregion
}
