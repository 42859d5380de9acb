/*
 * Two multi-value converters that both pass the same five bound values to
 * ResourceUiStateSelector.Select and return its result. The values are a server subscription
 * state, a subscription state, an active flag, a progress error type and an actionable flag. Each
 * converter checks the count and types of the values in that order. On a mismatch it reports an
 * assertion failure through the tracer and returns null instead of throwing. ConvertBack throws,
 * so only one-way bindings work.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.AppMonitor.WpfUi
{
    public class IconViewActionCellConverter : FrameworkElement, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value such as DependencyProperty.UnsetValue, which WPF passes while a binding has
            // no value yet, fails these type checks and takes the mismatch path.
            if (values.Length == 5 && values[0] is ServerSubscriptionState && values[1] is SubscriptionState && values[2] is bool && values[3] is ProgressErrorType && values[4] is bool)
            {
                ServerSubscriptionState sss = (ServerSubscriptionState)values[0];
                SubscriptionState ss = (SubscriptionState)values[1];
                bool isActive = (bool)values[2];
                ProgressErrorType pet = (ProgressErrorType)values[3];
                bool isActionable = (bool)values[4];
                return ResourceUiStateSelector.Select(sss, ss, isActive, pet, isActionable);
            }
            Tracer.UI.AssertFailed("Args mismatch for {0}", this.GetType().Name);
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws on any call, so a TwoWay binding through this converter fails when it writes
            // back.
            throw new NotSupportedException();
        }
    }

    public class MyAppsViewActionCellConverter : FrameworkElement, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same mapping as IconViewActionCellConverter. Only the assertion text differs.
            if (values.Length == 5 && values[0] is ServerSubscriptionState && values[1] is SubscriptionState && values[2] is bool && values[3] is ProgressErrorType && values[4] is bool)
            {
                ServerSubscriptionState sss = (ServerSubscriptionState)values[0];
                SubscriptionState ss = (SubscriptionState)values[1];
                bool isActive = (bool)values[2];
                ProgressErrorType pet = (ProgressErrorType)values[3];
                bool isActionable = (bool)values[4];
                return ResourceUiStateSelector.Select(sss, ss, isActive, pet, isActionable);
            }
            Tracer.UI.AssertFailed("Args mismatch for {0} (may be spurious)", this.GetType().Name);
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
