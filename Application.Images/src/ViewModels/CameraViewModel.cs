/*
 * Tracks three camera status slots for data binding, each holding a status text and the time that
 * text was last set. The constructor subscribes four handlers to the shared StateEvent, each
 * filtered by StateName. CameraState1, CameraState2 and CameraState3 each write their own slot's
 * text and stamp the current local time. CameraClear resets all three slots to the starting
 * placeholder text with empty times. Every handler ignores events whose State is null or empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Cores;
using Cores.Extensions;
using Cores.Ioc;

namespace Application.Images.ViewModels;

public class CameraViewModel : ObservableObject
{
    /// <summary>
    /// Each slot starts with the same placeholder text that a CameraClear event later restores.
    /// </summary>
    private string _state1 = "等待";
    private string _state2 = "等待";
    private string _state3 = "等待";

    public string State1
    {
        get => _state1;
        set
        {
            // Ordinal equality skips PropertyChanged when a handler writes the text it already
            // holds, for example a repeated status, though the matching time property still
            // changes.
            if (string.Equals(_state1, value, StringComparison.Ordinal))
                return;
            _state1 = value;
            OnPropertyChanged(nameof(State1));
        }
    }
    
    public string State2
    {
        get => _state2;
        set
        {
            if (string.Equals(_state2, value, StringComparison.Ordinal))
                return;
            _state2 = value;
            OnPropertyChanged(nameof(State2));
        }
    }
    
    public string State3
    {
        get => _state3;
        set
        {
            if (string.Equals(_state3, value, StringComparison.Ordinal))
                return;
            _state3 = value;
            OnPropertyChanged(nameof(State3));
        }
    }

    /// <summary>
    /// Time strings stay empty until their slot receives its first non-empty status.
    /// </summary>
    private string _dateTime1Str=string.Empty;
    private string _dateTime2Str=string.Empty;
    private string _dateTime3Str=string.Empty;

    public string DateTime1Str
    {
        get => _dateTime1Str;
        set
        {
            if (string.Equals(_dateTime1Str, value, StringComparison.Ordinal))
                return;
            _dateTime1Str = value;
            OnPropertyChanged(nameof(DateTime1Str));
        }
    }
    
    public string DateTime2Str
    {
        get => _dateTime2Str;
        set
        {
            if (string.Equals(_dateTime2Str, value, StringComparison.Ordinal))
                return;
            _dateTime2Str = value;
            OnPropertyChanged(nameof(DateTime2Str));
        }
    }
    
    public string DateTime3Str
    {
        get => _dateTime3Str;
        set
        {
            if (string.Equals(_dateTime3Str, value, StringComparison.Ordinal))
                return;
            _dateTime3Str = value;
            OnPropertyChanged(nameof(DateTime3Str));
        }
    }

    public CameraViewModel()
    {
        // The subscription tokens returned here are discarded, so nothing in this class
        // unsubscribes these handlers.
        PrismProvider.EventAggregator.GetEvent<Share.Events.StateEvent>().Subscribe(res =>
            {
                // Even a clear event needs a non-empty State, otherwise nothing is reset.
                if (string.IsNullOrEmpty(res.State))
                    return;
                State1 = "等待";
                State2 = "等待";
                State3 = "等待";
                DateTime1Str = string.Empty;
                DateTime2Str = string.Empty;
                DateTime3Str = string.Empty;
            },
            arg => arg.StateName == Share.Types.StateNameType.CameraClear);
        PrismProvider.EventAggregator.GetEvent<Share.Events.StateEvent>().Subscribe(res =>
            {
                if (string.IsNullOrEmpty(res.State))
                    return;
                State1 = res.State;
                // The time is taken when the event is handled, not carried in the event.
                DateTime1Str = DateTime.Now.ToDateTimeString();
            },
            arg => arg.StateName == Share.Types.StateNameType.CameraState1);
        PrismProvider.EventAggregator.GetEvent<Share.Events.StateEvent>().Subscribe(res =>
            {
                if (string.IsNullOrEmpty(res.State))
                    return;
                // Slot 2 changes only for CameraState2 events; the other slots keep their values.
                State2 = res.State;
                DateTime2Str = DateTime.Now.ToDateTimeString();
            },
            arg => arg.StateName == Share.Types.StateNameType.CameraState2);
        PrismProvider.EventAggregator.GetEvent<Share.Events.StateEvent>().Subscribe(res =>
            {
                if (string.IsNullOrEmpty(res.State))
                    return;
                State3 = res.State;
                DateTime3Str = DateTime.Now.ToDateTimeString();
            },
            arg => arg.StateName == Share.Types.StateNameType.CameraState3);
    }
}
