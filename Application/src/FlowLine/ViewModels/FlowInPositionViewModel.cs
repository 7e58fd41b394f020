/*
 * Turns the in-position signal into display state through one StateEvent subscription, made in the
 * constructor and filtered to FLInpositionSgin. A "1" arriving while State is still "等待" records
 * the time and republishes "1" under FlowLineControl, which other listeners use to reset for a new
 * part. Later "1"s only keep State at "到位". Any other non-empty value clears the time and returns
 * to "等待".
 */
using Application.Share.Events;
using Application.Share.Models;
using Application.Share.Types;
using CommunityToolkit.Mvvm.ComponentModel;
using Cores.Extensions;
using Cores.Ioc;
using System;

namespace Application.FlowLine.ViewModels
{
    public class FlowInPositionViewModel : ObservableObject
    {
        #region== Property ==
        /// <summary>
        /// Starts at the waiting text, so the first "1" received counts as an arrival.
        /// </summary>
        private string state = "等待";
        public string State
        {
            get { return state; }
            set
            {
                // Ordinal comparison skips the change notification when the value is unchanged, so
                // repeated identical values do not redraw.
                if (string.Equals(state, value, StringComparison.Ordinal)) return;
                state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        private string dateTimeStr = string.Empty;
        public string DateTimeStr
        {
            get { return dateTimeStr; }
            set
            {
                if (string.Equals(dateTimeStr, value, StringComparison.Ordinal)) return;
                dateTimeStr = value;
                OnPropertyChanged(nameof(DateTimeStr));
            }
        }

        #endregion
        public FlowInPositionViewModel()
        {
            // The handler runs for every published in-position value, and the poll loop publishes
            // one on every pass.
            PrismProvider.EventAggregator.GetEvent<StateEvent>().Subscribe((res) =>
            {
                if (string.IsNullOrEmpty(res.State))
                    return;
                if (res.State.Equals("1"))
                {
                    // Only the change from waiting to in-position stamps the time and publishes
                    // FlowLineControl, so a signal held at "1" across many polls announces the
                    // arrival once.
                    if (State.Equals("等待"))
                    {
                        DateTimeStr = DateTime.Now.ToDateTimeString();
                        PrismProvider.EventAggregator.GetEvent<StateEvent>().Publish(new StateEventArg { State = "1", StateName = StateNameType.FlowLineControl });
                    }
                    State = "到位";
                }
                else
                {
                    // Any non-"1" value, such as "0", ends the arrival, and the next "1" counts as
                    // a new one.
                    DateTimeStr = string.Empty;
                    State = "等待";
                }
            }, (arg) => arg.StateName == StateNameType.FLInpositionSgin);
        }
    }
}
