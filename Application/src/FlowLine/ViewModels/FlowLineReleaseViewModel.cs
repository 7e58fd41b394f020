/*
 * Shows the outcome of the latest release write through two StateEvent subscriptions made in the
 * constructor. FLReleaseSign sets State to "成功" for "1" or "失败" for any other non-empty value, and
 * stamps the time. FlowLineControl resets to "等待" with no time. FlowInPositionViewModel publishes
 * that reset when a new part arrives, so each part's result starts from waiting.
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
    public  class FlowLineReleaseViewModel:ObservableObject
    {
        #region==Property==

        private string state = "等待";
        public string State
        {
            get { return state; }
            set
            {
                if (string.Equals(state, value, StringComparison.Ordinal)) return;
                state = value;
                // With no argument, OnPropertyChanged takes the caller's member name, here
                // "State".
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }
        #endregion
        public FlowLineReleaseViewModel()
        {
            PrismProvider.EventAggregator.GetEvent<StateEvent>().Subscribe(res =>
            {
                // Null or empty values are ignored and leave the last result showing.
                if (string.IsNullOrEmpty(res.State))
                    return;
                if(res.State.Equals("1"))
                {
                    State="成功";  
                }
                else
                {
                    State  = "失败";
                }
                // The time is stamped for both success and failure.
                DateTimeStr = DateTime.Now.ToDateTimeString(); 
            }, arg => arg.StateName == StateNameType.FLReleaseSign);

            PrismProvider.EventAggregator.GetEvent<StateEvent>().Subscribe(res =>
            {
                // Any non-empty FlowLineControl value resets the display; the value itself is not
                // inspected.
                if (string.IsNullOrEmpty(res.State))
                    return;
                State = "等待";
                DateTimeStr = string.Empty; 
            }, arg => arg.StateName == StateNameType.FlowLineControl); 

        }

        
    }
}
