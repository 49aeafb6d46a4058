/*
 * Shared base for the reading containers. It starts each instance with empty attribute and
 * pick-list lists, and it lets subclasses raise PropertyChanged for bound views.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public abstract class BaseReading : INotifyPropertyChanged
    {
        public BaseReading()
        {
            AttributeInfos = new List<AttributeInfo>();
            PickListSets = new List<PickList>();
        }

        public List<AttributeInfo> AttributeInfos { get; set; }

        public List<PickList> PickListSets { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the event is null, so raising is skipped instead of throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
