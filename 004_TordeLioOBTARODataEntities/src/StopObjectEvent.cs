/*
 * Holds one event record linked to a route, stop and stop object, with nullable keys, flags,
 * score, duration, text and timestamps. Only IsCompleted raises PropertyChanged when set, so a
 * binding that watches any other property sees no update after a change.
 */
using System;
using System.ComponentModel;

namespace TordeLio.OBTARO.DataEntities
{
    public class StopObjectEvent : INotifyPropertyChanged
    {
        public long PK { get; set; }
        public Nullable<long> EventID { get; set; }
        public Nullable<long> EventRuleID { get; set; }
        public Nullable<long> RouteID { get; set; }
        public Nullable<long> StopID { get; set; }
        public Nullable<long> StopObjectID { get; set; }
        public Nullable<long> StopObjectTypeID { get; set; }
        public Nullable<long> IsActive { get; set; }
        /// <summary>
        /// Backing field for IsCompleted, so its setter can raise the notification.
        /// </summary>
        private Nullable<long> isCompleted;
        public Nullable<long> IsCompleted 
        {
            get { return isCompleted; }
            set
            {
                // The event fires on every assignment, even when the new value equals the old one.
                isCompleted = value;
                OnPropertyChanged("IsCompleted");
            }
        }
        public Nullable<long> Score { get; set; }
        public Nullable<decimal> Duration { get; set; }
        public string EventDescription { get; set; }
        public string Status { get; set; }
        public string Priority { get; set; }
        public Nullable<System.DateTime> EventStartDate { get; set; }
        public Nullable<System.DateTime> EventEndDate { get; set; }
        public Nullable<System.DateTime> ModifiedOn { get; set; }
        public Nullable<System.DateTime> CreatedOn { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            // The event is null while nothing is subscribed, so this check skips the raise instead
            // of throwing.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
