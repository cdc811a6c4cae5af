using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace DorbeZa
{

    /// <summary>
    /// Registers a window for arrival and removal notices of HID device interfaces.
    /// </summary>
    internal static class UsbNotification
    {
		/// <summary>
		/// Is sent when a device or piece of media has been inserted and becomes available.
		/// </summary>
		public const int DbtDevicearrival = 0x8000;
		/// <summary>
		/// Is sent when a device or piece of media has been removed.
		/// </summary>
		public const int DbtDeviceremovecomplete = 0x8004;
		/// <summary>
		/// The WM_DEVICECHANGE message is sent to the following windows: 
		/// Those that registered to receive this message, that is, those that used SetupDiRegisterDeviceInterface with DBT_DEVICEARRIVAL, DBT_DEVICEREMOVECOMPLETE, DBT_DEVICEQUERYREMOVE, DBT_DEVICEQUERYREMOVEFAILED or DBT_DEVICEREMOVEPENDING. 
		/// Those that are at the top level. 
		/// 
		/// Those that are in an application-defined category that is to receive notification, that is, those that used RegisterDeviceNotification to register for notification for that category.
		/// </summary>
		/// <remarks>
		/// See :http://msdn.microsoft.com/en-gb/library/aa363480(VS.85).aspx
		/// </remarks>
		public const int WmDevicechange = 0x0219;

        /// <summary>
        /// Only the HID GUID is used. The USB GUID is an alternative filter class.
        /// </summary>
        private static readonly Guid GuidDevinterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED"); // USB devices
        private static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030"); // HID devices
        private static IntPtr notificationHandle;
        /// <summary>
        /// Marks the filter as a device interface filter, so ClassGuid selects the class.
        /// </summary>
        private const int DbtDevtypDeviceinterface = 5;
		/// <summary>
		/// The GetActiveWindow function retrieves the active window attached to the calling thread's message queue.
		/// </summary>
		/// <returns>
		/// The return value is the handle to the active window attached to the calling thread's message queue. Otherwise, the return value is NULL.
		/// </returns>
		[DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
		public static extern IntPtr GetActiveWindow();

		/// <summary>
		/// The GetForegroundWindow function returns a handle to the foreground window (the window with which the user is currently working). The system assigns a slightly higher priority to the thread that creates the foreground window than it does to other threads.
		/// </summary>
		/// <returns>
		/// The return value is a handle to the foreground window. The foreground window can be NULL in certain circumstances, such as when a window is losing activation.
		/// </returns>
		[DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
		public static extern IntPtr GetForegroundWindow();


		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// With flags 0 the handle must be a window. Notices then arrive at that window as
        /// WmDevicechange messages. Each call overwrites notificationHandle, so only the last
        /// registration can be unregistered.
        /// </summary>
        public static void RegisterHIDDeviceNotification(IntPtr windowHandle)
        {
            DevBroadcastDeviceinterface devBroadcastDeviceInterface = new DevBroadcastDeviceinterface
			{
				DeviceType = DbtDevtypDeviceinterface,
				Reserved = 0,
                // Use GuidDevinterfaceUSBDevice for all USB devices. Use GUID_DEVINTERFACE_HID for all HID devices.
				ClassGuid = GUID_DEVINTERFACE_HID,
                Name = 0
            };

            // Size must equal the marshalled size: 4+4+4+16+2 = 30 bytes, padded to 32 by the
            // 4-byte alignment of the Guid.
            devBroadcastDeviceInterface.Size = Marshal.SizeOf(devBroadcastDeviceInterface);
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceInterface.Size);
            // Copy the DevBroadcastDeviceinterface into the buffer.
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

            // Register for notifications.
            notificationHandle = RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer, 0);
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }

        /// <summary>
        /// Unregisters only the handle saved by the most recent registration.
        /// </summary>
        public static void UnregisterUsbDeviceNotification()
        {
            UnregisterDeviceNotification(notificationHandle);
        }

        // Struct for parameters of the WM_DEVICECHANGE message
        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceinterface
        {
            /// <summary>
            /// The field order must match the native device interface broadcast header, because the
            /// struct is marshalled byte for byte.
            /// </summary>
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            /// <summary>
            /// Stands in for the variable-length name, which is left empty in a filter.
            /// </summary>
            internal short Name;
        } 
    }
}
