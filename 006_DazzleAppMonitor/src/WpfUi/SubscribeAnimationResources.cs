/*
 * Holds a control template and a storyboard together as one settable resource pair.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Dazzle.AppMonitor.WpfUi
{
    public class SubscribeAnimationResources
    {
        public ControlTemplate Template { get; set; }
        public Storyboard Storyboard { get; set; }
    }
}
