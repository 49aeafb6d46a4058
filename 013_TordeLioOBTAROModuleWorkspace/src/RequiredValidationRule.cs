/*
 * WPF validation rule for required reading fields. The bound BindingProxy supplies the attribute
 * definition and the reading row, and Validate fails with the required-field message when a
 * required attribute has no usable value. A value counts as missing when null or empty, when "0"
 * for inch-measured attributes, and when "-1" or empty for picklists. On failure the tooltip on
 * the proxy's input control is cleared.
 */
using TordeLio.OBTARO.DataEntities;
using TordeLio.OBTARO.Common.Utils;
using System;
using System.Globalization;
using System.Windows.Controls;

namespace TordeLio.OBTAROModule.Workspace
{
    public class RequiredValidationRule : ValidationRule
    {
        public BindingProxy Proxy { get; set; }

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        { 
            // Proxy must be set before validation runs; a null Proxy throws here.
            AttributeInfo _attr = Proxy.Attribute;
            var _readingObj = Proxy.Reading;
            ValidationResult result = new ValidationResult(true, null);
            // MS.Internal.NamedObject is the type of WPF placeholder items such as the new-item
            // placeholder row, so such rows are never validated.
            if (_readingObj != null && !_readingObj.GetType().FullName.Equals("MS.Internal.NamedObject"))
            {
                // A null IsRequired counts as not required.
                if (_attr.IsRequired == 1)
                {
                    var shouldSync = ObjReflectionHelper.GetValueForProperty(_readingObj, "ShouldSync");
                    if (_attr.UnitOfMeasure != null)
                    {
                        if (_attr.UnitOfMeasure.Equals("in", StringComparison.CurrentCultureIgnoreCase) ||
                            _attr.UnitOfMeasure.Equals("inch", StringComparison.CurrentCultureIgnoreCase) ||
                            _attr.UnitOfMeasure.Equals("inches", StringComparison.CurrentCultureIgnoreCase) ||
                            _attr.UnitOfMeasure.Equals("Ft/Inches", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // For inch units a zero counts as missing, so a required length of 0
                            // is rejected.
                            if (value == null || value.ToString() == "0")
                            {
                                result = new ValidationResult(false, Properties.Resources.WSDP_ReqFieldErrMsg);
                            }
                        }
                    }
                    // Reached only if the inch check passed. A picklist value of "-1" is rejected
                    // just like a null or empty one.
                    if (result.IsValid)
                    {
                        if (_attr.AttributeTypeName.Equals("picklist", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (value == null || value.ToString() == "-1" || value.ToString()==string.Empty)
                            {
                                result = new ValidationResult(false, Properties.Resources.WSDP_ReqFieldErrMsg);
                            }
                        }
                        else
                        {
                            if (value == null || value.ToString() == string.Empty)
                            {
                                result = new ValidationResult(false, Properties.Resources.WSDP_ReqFieldErrMsg);
                            }
                        }
                    }
                    
                    if (!result.IsValid)
                    {
                        try
                        {
                            // The tooltip is cleared only on failure, and any exception from
                            // clearing it is ignored so the failed result is still returned.
                            if (Proxy.InputEle!=null && Proxy.InputEle is Control)
                            {
                                (Proxy.InputEle as Control).ClearValue(Control.ToolTipProperty);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            return result;
        }
    }
}
