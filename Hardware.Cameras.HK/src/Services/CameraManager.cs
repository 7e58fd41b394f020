/*
 * Keeps up to three camera slots and routes calls to them by CameraPosition. GetCameraIds lists
 * every attached GigE or USB device as "name-serial", or as just the serial when no user name is
 * set. Init rebuilds each slot that has a config as an HkCamera. Each slot is built in its own try
 * block, so a fault in one slot does not stop the others. Trigger and Close act on one slot, or on
 * all three for any other position. SetGrabEvent attaches to whatever camera is in a slot at that
 * moment, so it belongs after Init.
 */
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Types;
using Cores.Ioc;
using MvCamCtrl.NET;
using System.Runtime.InteropServices;

namespace Hardware.Cameras.HK.Services;

[ExportedService(Lifetime.Singleton, typeof(ICameraManager))]
public class CameraManager: ICameraManager
{
    /// <summary>
    /// Slots stay null until Init gets a config for them, and every member here that reads a slot
    /// skips a null one.
    /// </summary>
    public ICamera? Camera1 { get; set; }
    public ICamera? Camera2 { get; set; }
    public ICamera? Camera3 { get; set; }
    /// <summary>
    /// 相机初始化状态
    /// </summary>
    public bool Initialized1 => Camera1?.Initialized ?? false;

    /// <summary>
    /// 相机初始化状态
    /// </summary>
    public bool Initialized2 => Camera2?.Initialized ?? false;

    /// <summary>
    /// 相机初始化状态
    /// </summary>
    public bool Initialized3 => Camera3?.Initialized ?? false;

    /// <summary>
    /// 相机触发完成后的回调事件
    /// </summary>
    public event Action<Mono8Photo>? OnGrabbed1;

    /// <summary>
    /// 相机触发完成后的回调事件
    /// </summary>
    public event Action<Mono8Photo>? OnGrabbed2;

    /// <summary>
    /// 相机触发完成后的回调事件
    /// </summary>
    public event Action<Mono8Photo>? OnGrabbed3;

    public CameraManager()
    {

    }

    /// <summary>
    /// 获取相机 Id 列表
    /// </summary>
    public List<string>? GetCameraIds()
    {
        // Returns null when enumeration fails or finds no device. It may return an empty list when
        // every entry is a zero pointer or gives an empty ID.
        var cameraIds = new List<string>();

        if (FindDevice(out var deviceInfo) == false)
            return null;

        foreach (var pDeviceInfo in deviceInfo.pDeviceInfo)
        {
            if (pDeviceInfo == IntPtr.Zero)
                continue;

            var mInfo = (MyCamera.MV_CC_DEVICE_INFO) Marshal.PtrToStructure(pDeviceInfo, typeof (MyCamera.MV_CC_DEVICE_INFO))!;
            // The GigE view is decoded for every device and replaced below for USB devices. For
            // example, a user name of "A" with serial "X1" gives "A-X1", while an empty name gives
            // just "X1".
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
            

            if (!string.IsNullOrEmpty(cameraId))
            {
                cameraIds.Add(cameraId);
            }
        }

        return cameraIds;
    }

    /// <summary>
    /// Returns false both when the SDK call fails and when it finds no device, so callers cannot
    /// tell the two apart. list is meaningful only when the result is true.
    /// </summary>
    private bool FindDevice(out MyCamera.MV_CC_DEVICE_INFO_LIST list)
    {
        list = new MyCamera.MV_CC_DEVICE_INFO_LIST();
        // The two transport-layer flags are OR-ed so that one enumeration covers both GigE and USB
        // devices.
        if (MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref list) != MyCamera.MV_OK)
            return false;

        if (list.nDeviceNum <= 0)
            return false;

        return true;
    }

    /// <summary>
    /// A null config leaves that slot as it was, neither closed nor re-initialized. The result is
    /// false only when an exception escapes from a slot's block.
    /// </summary>
    public bool Init(CameraConfig? config1, CameraConfig? config2, CameraConfig? config3)
    {
        var allSucceeded = true;
        try
        {
            if (config1 != null)
            {
                // The camera already in the slot is closed and dropped. Handlers that SetGrabEvent
                // added to it are not moved to the new camera.
                Camera1?.Close();
                Camera1 = new HkCamera(config1);
                // A false result from Init is only logged and does not clear allSucceeded, so a true
                // return does not mean every camera is running.
                if (!Camera1.Init())
                {
                    LoggerService.LoggerInfo($"【相机1】初始化失败");
                }

                // OnGrabbed1 is read here as its current delegate value. Only handlers already
                // attached to OnGrabbed1 at this point are forwarded, and handlers added to
                // OnGrabbed1 later never reach this camera.
                Camera1.OnGrabbed += OnGrabbed1;
            }
        }
        catch (Exception exception)
        {
            allSucceeded = false;

            // When an exception escapes, the slot may already hold the new camera while the
            // forwarding step above was skipped. An offline state is published for this slot.
            PrismProvider.EventAggregator.GetEvent<StateEvent>()
                .Publish(new StateEventArg() { State = "掉线", StateName = StateNameType.Camera, });
            LoggerService.LoggerInfo($"【相机1】失败:" + exception.Message);
        }

        try
        {
            if (config2 != null)
            {
                Camera2?.Close();
                Camera2 = new HkCamera(config2);
                if (!Camera2.Init())
                {
                    LoggerService.LoggerInfo($"【相机2】初始化失败");
                }

                Camera2.OnGrabbed += OnGrabbed2;
            }
        }
        catch (Exception exception)
        {
            allSucceeded = false;

            PrismProvider.EventAggregator.GetEvent<StateEvent>()
                .Publish(new StateEventArg() { State = "掉线", StateName = StateNameType.Camera2, });
            LoggerService.LoggerInfo($"【相机2】失败:" + exception.Message);
        }

        try
        {
            if (config3 != null)
            {
                Camera3?.Close();
                Camera3 = new HkCamera(config3);
                if (!Camera3.Init())
                {
                    LoggerService.LoggerInfo($"【相机3】初始化失败");
                }

                Camera3.OnGrabbed += OnGrabbed3;
            }
        }
        catch (Exception exception)
        {
            allSucceeded = false;

            PrismProvider.EventAggregator.GetEvent<StateEvent>()
                .Publish(new StateEventArg() { State = "掉线", StateName = StateNameType.Camera3, });
            LoggerService.LoggerInfo($"【相机3】失败:" + exception.Message);
        }

        return allSucceeded;
    }

    /// <summary>
    /// 触发相机
    /// </summary>
    /// <returns>是否触发成功</returns>
    public bool Trigger(CameraPosition cameraIndex = CameraPosition.未定义)
    {
        try
        {
            // Any position other than the three named ones, including the default 未定义, triggers
            // all three in order. An exception from one camera skips the cameras after it.
            switch (cameraIndex)
            {
                case CameraPosition.Camera1:
                    // The bool returned by each camera's Trigger is not checked, so true here
                    // means only that no exception was thrown.
                    Camera1?.Trigger();
                    break;
                case CameraPosition.Camera2:
                    Camera2?.Trigger();
                    break;
                case CameraPosition.Camera3:
                    Camera3?.Trigger();
                    break;
                default:
                    Camera1?.Trigger();
                    Camera2?.Trigger();
                    Camera3?.Trigger();
                    break;
            }
        }
        catch (Exception exception)
        {
            // Positions whose numeric value is zero or less are logged as all cameras.
            LoggerService.LoggerInfo($"【相机{(cameraIndex <= 0 ? "所有" : cameraIndex.ToString())}】触发失败:{exception.Message}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// 关闭并释放相机
    /// </summary>
    public void Close(CameraPosition cameraIndex = CameraPosition.未定义)
    {
        try
        {
            // As in Trigger, any unnamed position closes all three, and an exception stops the
            // remaining closes.
            switch (cameraIndex)
            {
                case CameraPosition.Camera1: Camera1?.Close(); break;
                case CameraPosition.Camera2: Camera2?.Close(); break;
                case CameraPosition.Camera3: Camera3?.Close();break;
                default:
                {
                    Camera1?.Close();
                    Camera2?.Close();
                    Camera3?.Close();
                    break;
                }
            }

        }
        catch (Exception exception)
        {
            LoggerService.LoggerInfo($"【相机{(cameraIndex <= 0 ? "所有" : cameraIndex.ToString())}】触发失败:{exception.Message}");
        }
    }

    /// <summary>
    /// Does nothing for an empty slot or for any other position. Because Init replaces slot
    /// objects, a handler attached before a later Init stays on the old camera.
    /// </summary>
    public void SetGrabEvent(CameraPosition cameraIndex, Action<Mono8Photo> grabAction)
    {
        switch (cameraIndex)
        {
            case CameraPosition.Camera1:
                if (Camera1 != null) 
                    Camera1.OnGrabbed += grabAction;
                break;
            case CameraPosition.Camera2:
                if (Camera2 != null) 
                    Camera2.OnGrabbed += grabAction;
                break;
            case CameraPosition.Camera3:
                if(Camera3 != null) 
                    Camera3.OnGrabbed += grabAction;
                break;
        }
    }
}
