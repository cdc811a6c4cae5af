/*
 * A channel whose value is a byte array; a new value replaces the stored one only when its bytes
 * differ.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using ODIF.Extensions;
using Newtonsoft.Json;

namespace ODIF
{
    /// <summary>
    /// Represents array of bytes. Mostively used if you want to establish arbitrary connections.
    /// </summary>
    [JsonObject(IsReference = true, ItemTypeNameHandling = TypeNameHandling.All)]
    public class ByteArray : DeviceChannel
    {
        /// <summary>
        /// The C runtime's memcmp returns zero when the given count of bytes match in both arrays.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int memcmp(byte[] b1, byte[] b2, IntPtr count);

        public ByteArray(String channelName, DataFlowDirection dataFlowDirection, String channelDescription = "", ImageSource icon = null, Int32 length = 0) :
            base(channelName , dataFlowDirection, channelDescription, icon)
        {
            _Value = new byte[length];
        }

        public ByteArray()
        {
            _Value = new byte[0];
        }

        public override dynamic Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Compares contents rather than references, so a new array holding the same bytes
                // raises no PropertyChanged. Only a differing array reaches the base setter.
                if (!ByteArrayCompare(value, base.Value))
                { base.Value = value; }
            }
        }

        private static bool ByteArrayCompare(byte[] b1, byte[] b2)
        {
            // Lengths are checked first, so memcmp only runs on arrays of equal size; {1,2}
            // against {1,2,3} returns false without calling it.
            return b1.Length == b2.Length && memcmp(b1, b2, new IntPtr(b1.Length)) == 0;
        }
    }
}
