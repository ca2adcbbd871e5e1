/*
 * Carries two unmanaged pointers, card_idm and card_pmm, as a plain value type.
 */
using System;

namespace FelicaDotNet
{
    #region public struct structure_card_information

    public struct structure_card_information
    {
        public IntPtr card_idm;
        public IntPtr card_pmm;
    }

    #endregion
}
