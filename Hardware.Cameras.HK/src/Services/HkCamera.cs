/*
 * Drives one camera through the MvCamCtrl SDK, chosen by matching CameraConfig.CameraId against
 * the enumerated GigE and USB devices. DoInit finds the device, creates and opens its handle, sets
 * the GigE packet size, puts the camera in software-triggered mode, registers the frame callback
 * and starts grabbing. After that, each Trigger sends one software trigger. The resulting frame
 * arrives in OnCallback, which copies it into a reused unmanaged Mono8 buffer and raises the
 * grabbed event. DoClose stops grabbing, then closes and destroys the handle.
 */
using Application.Share.Loggers;
using Cores.Helpers;
using Cores.Models;
using MvCamCtrl.NET;
using System.Runtime.InteropServices;

namespace Hardware.Cameras.HK.Services;

public class HkCamera: CameraBase
{
    private MyCamera? _myCamera;
    /// <summary>
    /// The delegate is held in a field so it stays reachable for the garbage collector while native
    /// code keeps calling it. A local would leave the SDK holding a pointer to a collected
    /// delegate.
    /// </summary>
    MyCamera.cbOutputExdelegate callback = null!;

    /// <summary>
    /// Allocated from the first frame's width and height and reused for every later frame, so every
    /// Mono8Photo is built over this same buffer object.
    /// </summary>
    private UnmanagedArray2D<Mono8>? _bufferMono8;
    public HkCamera(CameraConfig? cameraConfig) : base(cameraConfig)
    {
    }

    /// <summary>
    /// 关闭
    /// </summary>
    /// <returns></returns>
    public override bool DoClose()
    {
        // With no SDK object, each step yields -1: the stop failure is logged and the method
        // returns false at the close step.
        var result = _myCamera?.MV_CC_StopGrabbing_NET() ?? -1;
        // A failed stop, as for a camera whose init failed before grabbing started, is only logged,
        // so the device is still closed and destroyed; close and destroy stop at the first failure.
        if (result != 0)
        {
            LoggerService.LoggerInfo($"海康停止抓图失败:{result}");
        }

        result = _myCamera?.MV_CC_CloseDevice_NET() ?? -1;
        if (result != 0)
        {
            LoggerService.LoggerInfo($"海康关闭相机失败:{result}");
            return false;
        }

        result = _myCamera?.MV_CC_DestroyDevice_NET() ?? -1;
        if (result != 0)
        {
            LoggerService.LoggerInfo($"海康销毁相机失败:{result}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false only when the enumeration call fails. Finding no device, or no matching ID,
    /// throws instead, and DoInit does not catch it.
    /// </summary>
    private bool FindDevice(out MyCamera.MV_CC_DEVICE_INFO device)
    {
        device = new MyCamera.MV_CC_DEVICE_INFO();

        //枚举设备列表
        var pDeviceInfoList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
        if (MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref pDeviceInfoList) != 0)
        {
            return false;
        }

        //设备数量
        if (pDeviceInfoList.nDeviceNum <= 0)
        {
            throw new Exception($"【{CameraConfig.CameraId}】初始化失败, 未查询到相机");
        }
        
        //遍历设备
        var index = -1;
        var find = false;
        foreach (var pDeviceInfo in pDeviceInfoList.pDeviceInfo)
        {
            // index counts every entry, including skipped zero pointers, so it stays the array
            // position read again below.
            index++;
            if (pDeviceInfo == IntPtr.Zero)
                continue;
            
            var mInfo = (MyCamera.MV_CC_DEVICE_INFO) Marshal.PtrToStructure(pDeviceInfo, typeof (MyCamera.MV_CC_DEVICE_INFO))!;
            var gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO) MyCamera.ByteToStruct(mInfo.SpecialInfo.stGigEInfo, typeof (MyCamera.MV_GIGE_DEVICE_INFO));
            var cameraId = gigeInfo.chUserDefinedName != ""
                ? gigeInfo.chUserDefinedName + "-" + gigeInfo.chSerialNumber
                : gigeInfo.chSerialNumber;
            // A USB camera's name and serial are in the USB view of the device info.
            if (mInfo.nTLayerType == MyCamera.MV_USB_DEVICE)
            {
                var usbInfo = (MyCamera.MV_USB3_DEVICE_INFO) MyCamera.ByteToStruct(mInfo.SpecialInfo.stUsb3VInfo, typeof (MyCamera.MV_USB3_DEVICE_INFO));
                cameraId = usbInfo.chUserDefinedName != "" ? usbInfo.chUserDefinedName + "-" + usbInfo.chSerialNumber : usbInfo.chSerialNumber;
            }

            // string.Equals is ordinal and case-sensitive, and the first device whose ID matches
            // is taken.
            if (!string.IsNullOrEmpty(cameraId) && cameraId.Equals(CameraConfig.CameraId))
            {
                find = true;
                break;
            }
        }

        if (!find)
        {
            throw new Exception($"【{CameraConfig.CameraId}】初始化失败, 未查询到相机");
        }

        device = (MyCamera.MV_CC_DEVICE_INFO) Marshal.PtrToStructure(pDeviceInfoList.pDeviceInfo[index], typeof (MyCamera.MV_CC_DEVICE_INFO))!;
        return true;
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <returns></returns>
    public override bool DoInit()
    {
        var result = -1;
        
        //查找相机
        if (FindDevice(out var device) == false)
        {
            // FindDevice does not set result, so the code logged here is still -1.
            LoggerService.LoggerInfo($"查找海康相机失败:{result}");
            return false;
        }
        
        // The MyCamera object is kept across re-inits, and only its device handle is created and
        // destroyed.
        _myCamera ??= new MyCamera();

        //创建相机
        result = _myCamera.MV_CC_CreateDevice_NET(ref device);
        if (result != 0)
        {
            LoggerService.LoggerInfo($"创建海康相机失败:{result}");
            return false;
        }

        //打开相机
        result = _myCamera.MV_CC_OpenDevice_NET();
        if (result != 0)
        {
            // Only the handle exists at this point, so it is destroyed directly rather than
            // through DoClose.
            _myCamera.MV_CC_DestroyDevice_NET();
            LoggerService.LoggerInfo($"打开海康相机失败:{result}");
            return false;
        }
        
        // From here on a failure releases the opened device (DoClose), so the camera can be opened
        // again.
        // ch:探测网络最佳包大小(只对GigE相机有效) | en:Detection network optimal package size(It only works for the GigE camera)
        if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
        {
            int nPacketSize = _myCamera.MV_CC_GetOptimalPacketSize_NET();
            // A probed size of zero or less is treated as a failure.
            if (nPacketSize > 0)
            {
                result = _myCamera.MV_CC_SetIntValue_NET("GevSCPSPacketSize", (uint)nPacketSize);
                if (result != 0)
                {
                    LoggerService.LoggerInfo($"设置海康相机GevSCPSPacketSize失败:{result}");
                    DoClose();
                    return false;
                }
            }
            else
            {
                LoggerService.LoggerInfo($"获取海康相机GevSCPSPacketSize失败:{result}");
                DoClose();
                return false;
            }
        }
        
        //打开触发模式
        result = _myCamera.MV_CC_SetEnumValue_NET("TriggerMode", (uint)MyCamera.MV_CAM_TRIGGER_MODE.MV_TRIGGER_MODE_ON);
        if (result != 0)
        {
            LoggerService.LoggerInfo($"海康相机开启触发模式失败:{result}");
            DoClose();
            return false;
        }

        // TriggerMode and this Software source are set before grabbing starts, so frames come only
        // when Trigger sends TriggerSoftware.
        result = _myCamera.MV_CC_SetEnumValueByString_NET("TriggerSource", "Software");
        if (result != 0)
        {
            LoggerService.LoggerInfo($"海康相机开启软触发失败:{result}");
            DoClose();
            return false;
        }
        
        callback = new MyCamera.cbOutputExdelegate(OnCallback);
        // The callback is registered before StartGrabbing so that no frame arrives without a
        // receiver.
        result = _myCamera.MV_CC_RegisterImageCallBackEx_NET(callback, IntPtr.Zero);
        if (result != 0)
        {
            LoggerService.LoggerInfo($"海康相机开启回调失败:{result}");
            DoClose();
            return false;
        }

        result = _myCamera.MV_CC_StartGrabbing_NET();
        if (result != 0)
        {
            LoggerService.LoggerInfo($"海康相机开启抓图失败:{result}");
            DoClose();
            return false;
        }

        return true;
    }

    private void OnCallback(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser)
    {
        // For example, a first frame of 1280 by 1024 fixes the buffer at that size, and later
        // frames are copied into it at that size whatever their own dimensions.
        _bufferMono8 ??= new UnmanagedArray2D<Mono8>(pFrameInfo.nWidth, pFrameInfo.nHeight, true);

        MemoryHelper.CopyMemory(_bufferMono8.Header, pData, _bufferMono8.Length);

        InvokeOnGrabbed(new Mono8Photo(_bufferMono8));
    }
    
    /// <summary>
    /// 触发
    /// </summary>
    /// <returns>是否触发成功</returns>
    public override bool Trigger()
    {
        // Returns false with code -1 when DoInit has not yet created the SDK object.
        var result = _myCamera?.MV_CC_SetCommandValue_NET("TriggerSoftware") ?? -1;
        if (result != 0)
        {
            LoggerService.LoggerInfo($"海康相机软触发失败:{result}");
            return false;
        }

        return true;
    }
}
