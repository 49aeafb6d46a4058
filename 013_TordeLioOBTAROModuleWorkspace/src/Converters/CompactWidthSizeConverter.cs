/*
 * Returns a pixel width for a layout element. The bound value is a compact-mode flag, and the
 * parameter names the element as "metadatarowheadercell" or "datagrid", compared in lower case.
 * Compact mode gives 200 or 100, and otherwise 250 or 150.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace TordeLio.OBTAROModule.Workspace.Converters
{
    class CompactWidthSizeConverter : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            // 250 is the result for any other parameter in both modes, for a null parameter, and
            // after an exception.
            int appliedWidth = 250;
            try
            {
                // An unset value takes the wider branch. A null or non-bool value makes the cast
                // throw, and the catch returns 250. For example, true with "DataGrid" gives 100,
                // while false gives 150.
                if (values != DependencyProperty.UnsetValue && (bool)values)
                {
                    if (parameter != null)
                    {
                        if (parameter.ToString().ToLower().Equals("metadatarowheadercell"))
                        {
                            appliedWidth = 200;
                        }
                        else if (parameter.ToString().ToLower().Equals("datagrid"))
                        {
                            appliedWidth = 100;
                        }
                    }
                }
                else
                { //previously sized value
                    if (parameter != null)
                    {
                        if (parameter.ToString().ToLower().Equals("metadatarowheadercell"))
                        {
                            appliedWidth = 250;
                        }
                        else if (parameter.ToString().ToLower().Equals("datagrid"))
                        {
                            appliedWidth = 150;
                        }
                    }
                }

                return appliedWidth;
            }
            catch (Exception)
            {
                return appliedWidth;
            }

        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
