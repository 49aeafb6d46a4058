using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// Marks an input as invalid with a message (it shows the validation error template, and the
    /// message is in Validation.GetErrors), or clears the marks.
    /// </summary>
    public static class ValidationsHelper
    {
        // Holds the binding the mark is attached to, so inputs without a binding can be marked too.
        private static readonly DependencyProperty ValidationMarkProperty =
            DependencyProperty.RegisterAttached("ValidationMark", typeof(object), typeof(ValidationsHelper));

        public static void ValidationMarkInvalid(this FrameworkElement control, string message)
        {
            if (control == null)
                return;
            BindingExpressionBase expression = BindingOperations.GetBindingExpressionBase(control, ValidationMarkProperty)
                ?? BindingOperations.SetBinding(control, ValidationMarkProperty, new Binding { Source = message, Mode = BindingMode.OneWay });
            Validation.MarkInvalid(expression, new ValidationError(new ExceptionValidationRule(), expression, message, null));
        }

        /// <summary>
        /// Clears every validation error on the control's bindings.
        /// </summary>
        public static void ValidationClear(this FrameworkElement control)
        {
            if (control == null)
                return;
            var expressions = new List<BindingExpressionBase>();
            LocalValueEnumerator values = control.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                BindingExpressionBase expression = BindingOperations.GetBindingExpressionBase(control, values.Current.Property);
                if (expression != null)
                    expressions.Add(expression);
            }
            foreach (BindingExpressionBase expression in expressions)
                Validation.ClearInvalid(expression);
        }
    }
}
