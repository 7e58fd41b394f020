// Stand-in for the camera SDK (MvCamCtrl.NET), written from the repo's callers (Hardware.Cameras.HK): a device
// enumerator and a device handle with only the members they call. This stand-in has no devices: the
// enumeration reports none, and a handle can be neither created nor used, so every device call
// returns an error code.
using System.Runtime.InteropServices;

namespace MvCamCtrl.NET
{
    public class MyCamera
    {
        public const int MV_OK = 0;

        /// <summary>Error code of a call that needs a device this stand-in does not have.</summary>
        public const int MV_E_NODEVICE = -1;

        public const uint MV_GIGE_DEVICE = 0x1;
        public const uint MV_USB_DEVICE = 0x4;

        private const int MaxDevices = 256;

        public delegate void cbOutputExdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser);

        public enum MV_CAM_TRIGGER_MODE
        {
            MV_TRIGGER_MODE_OFF = 0,
            MV_TRIGGER_MODE_ON = 1,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxDevices)]
            public IntPtr[] pDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public SPECIAL_INFO SpecialInfo;
        }

        /// <summary>The device's transport-layer info: the GigE view, or the USB view for a USB device.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SPECIAL_INFO
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] stGigEInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] stUsb3VInfo;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_GIGE_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chUserDefinedName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chSerialNumber;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_USB3_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chSerialNumber;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string chUserDefinedName;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_FRAME_OUT_INFO_EX
        {
            public ushort nWidth;
            public ushort nHeight;
        }

        /// <summary>
        /// Lists the devices of the given transport layers: none here, so the count is 0 and every slot empty.
        /// </summary>
        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            stDevList.nDeviceNum = 0;
            stDevList.pDeviceInfo = new IntPtr[MaxDevices];
            return MV_OK;
        }

        /// <summary>Reads a structure of the given type from its bytes.</summary>
        public static object ByteToStruct(byte[] bytes, Type type)
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type)!;
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>No listed device matches the given one, so no handle is created; without a handle every call below fails.</summary>
        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo) => MV_E_NODEVICE;

        public int MV_CC_OpenDevice_NET() => MV_E_NODEVICE;

        public int MV_CC_DestroyDevice_NET() => MV_E_NODEVICE;

        public int MV_CC_CloseDevice_NET() => MV_E_NODEVICE;

        public int MV_CC_StartGrabbing_NET() => MV_E_NODEVICE;

        public int MV_CC_StopGrabbing_NET() => MV_E_NODEVICE;

        /// <summary>The packet size of the open device (&gt; 0); an error code (negative) without one.</summary>
        public int MV_CC_GetOptimalPacketSize_NET() => MV_E_NODEVICE;

        public int MV_CC_SetIntValue_NET(string strKey, uint nValue) => MV_E_NODEVICE;

        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue) => MV_E_NODEVICE;

        public int MV_CC_SetEnumValueByString_NET(string strKey, string sValue) => MV_E_NODEVICE;

        public int MV_CC_RegisterImageCallBackEx_NET(cbOutputExdelegate cbOutput, IntPtr pUser) => MV_E_NODEVICE;

        public int MV_CC_SetCommandValue_NET(string strKey) => MV_E_NODEVICE;
    }
}
