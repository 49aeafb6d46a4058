/*
 * Holds the inputs and intermediate values for an interpolation. These are five AttributeInfo
 * references plus start, end, delivery, rate, bottom and reset values, with no logic.
 */
using TordeLio.OBTARO.DataEntities;

namespace TordeLio.OBTARO.Model.ModelExt
{
    public class InterpolationInfo
    {
        public AttributeInfo currentAttr { get; set; }
        public AttributeInfo deliveryAttr { get; set; }
        public AttributeInfo resetAttr { get; set; }
        public AttributeInfo rateAttr { get; set; }
        public AttributeInfo bottomAttr { get; set; }
        /// <summary>
        /// These values are typed object, so a consumer must cast or convert them, and they stay
        /// null until set.
        /// </summary>
        public object endVal { get; set; }
        public object startVal { get; set; }
        public object totalDeliveryVal { get; set; }
        public object interpolationRate { get; set; }
        public object bottomAttrVal { get; set; }
        public object resetVal { get; set; }
        public bool resetAttrVal { get; set; }
        public bool isInventoryFilled { get; set; }
        public double deliveryDblVal { get; set; }
    }
}
