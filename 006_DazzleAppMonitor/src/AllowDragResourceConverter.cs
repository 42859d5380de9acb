/*
 * Decides whether a resource may be dragged, using its local and server subscription states.
 * Markup use returns one shared instance, and the static IsMoveable overloads hold the rule for
 * both bindings and code.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Dazzle.Model;

namespace Dazzle.AppMonitor
{
    public class AllowDragResourceConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// One instance serves every binding, since the converter keeps no state.
        /// </summary>
        private static readonly AllowDragResourceConverter instance = new AllowDragResourceConverter();

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return instance;
        }

        /// <summary>
        /// Expects values[0] as SubscriptionState and values[1] as ServerSubscriptionState; other
        /// types make the casts throw.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return IsMoveable((SubscriptionState) values[0], (ServerSubscriptionState) values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static bool IsMoveable(IResource resource)
        {
            return resource != null && IsMoveable(resource.State, resource.ServerState);
        }

        /// <summary>
        /// Reduces to subscribed or subscribable: a logically subscribed resource is movable
        /// whatever the server says.
        /// </summary>
        public static bool IsMoveable(SubscriptionState localState, ServerSubscriptionState serverState)
        {
            return (!SubscriptionStateUtils.IsLogicallySubscribed(localState) && ServerSubscriptionStateUtils.IsSubscribable(serverState)) ||
                SubscriptionStateUtils.IsLogicallySubscribed(localState);
        }
    }
}
