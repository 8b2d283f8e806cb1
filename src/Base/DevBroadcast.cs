/*
 * Matches the Windows DEV_BROADCAST_HDR layout field by field, so a WM_DEVICECHANGE message's data
 * can be marshalled into it.
 */
using System.Runtime.InteropServices;

namespace Base
{
    /// <summary>
    /// Заголовок сообщения WM_DEVICECHANGE (Windows)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DEV_BROADCAST_HDR
    {
        public uint dbch_size;
        public uint dbch_devicetype;
        public uint dbch_reserved;
    }
}
