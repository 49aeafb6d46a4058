/*
 * Extends BaseReading with an observable collection of CustReading items, created empty so bound
 * views see later changes.
 */
using System.Collections.ObjectModel;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class CustomInfoReading : BaseReading
    {
        public CustomInfoReading()
        {
            CustomReadings = new ObservableCollection<CustReading>();
        }

        public ObservableCollection<CustReading> CustomReadings { get; set; }
    }
}
