/*
 * Dims a panel with a semi-transparent black overlay that leaves a rounded rectangular hole over
 * one target element, fading it in and out. One spotlight is tracked at a time: Apply removes any
 * previous overlay at once and records the new one in static fields, and Remove fades that overlay
 * out, detaches it when the fade completes and clears the fields. Calling Remove with nothing
 * shown does nothing.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Media = System.Windows.Media;

namespace Dazzle.AppMonitor.WpfUi
{
    public static class SpotlightEffect
    {
        /// <summary>
        /// Static state shared by Apply and Remove; both fields are set together and cleared
        /// together.
        /// </summary>
        private static System.Windows.Controls.Panel currentContainer = null;
        private static Path currentSpotlight = null;

        public static void Apply(
            System.Windows.Controls.Panel container,
            FrameworkElement spotlightTarget)
        {
            // The old overlay is removed immediately, without a fade, from the panel it was added
            // to, which may differ from container.
            if (null != currentSpotlight)
            {
                currentContainer.Children.Remove(currentSpotlight);
            }

            // Target's top-left in container coordinates, so the hole lines up over the target; a
            // 100x30 target at (40, 25) in the panel gives a hole Rect(40, 25, 100, 30).
            var translatedPoint = spotlightTarget.TranslatePoint(new Point(0, 0), container);

            // Sizes come from ActualWidth and ActualHeight, so both elements need to have been
            // laid out; a zero size gives an empty overlay or hole.
            var containerGeom = new RectangleGeometry();
            containerGeom.Rect = new Rect(0, 0, container.ActualWidth, container.ActualHeight);

            var holeGeom = new RectangleGeometry();
            holeGeom.Rect = new Rect(translatedPoint.X, translatedPoint.Y, spotlightTarget.ActualWidth, spotlightTarget.ActualHeight);
            holeGeom.RadiusX = 5.0;
            holeGeom.RadiusY = 5.0;

            // A GeometryGroup fills with the even-odd rule by default, so the area inside both
            // rectangles is left unfilled and the target shows through.
            var geomGroup = new GeometryGroup();
            geomGroup.Children.Add(containerGeom);
            geomGroup.Children.Add(holeGeom);

            currentSpotlight = CreateBasicSpotlightPath();
            currentSpotlight.Data = geomGroup;
            currentSpotlight.Visibility = Visibility.Visible;
            currentContainer = container;
            currentContainer.Children.Add(currentSpotlight);

            // No From value, so the fade starts at the path's current opacity, 0 from
            // CreateBasicSpotlightPath, and reaches 0.3 after 0.2 seconds.
            var fadeInAnimation = new DoubleAnimation();
            fadeInAnimation.To = 0.3;
            fadeInAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(0.2));

            var fadeInStoryboard = new Storyboard();
            fadeInStoryboard.Children.Add(fadeInAnimation);
            Storyboard.SetTarget(fadeInAnimation, currentSpotlight);
            Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(Path.OpacityProperty));
            fadeInStoryboard.Begin();
        }

        public static void Remove()
        {
            if (null == currentContainer || null == currentSpotlight)
            {
                return;
            }

            var fadeOutAnimation = new DoubleAnimation();
            fadeOutAnimation.To = 0.0;
            fadeOutAnimation.Duration = new Duration(System.TimeSpan.FromSeconds(0.2));
            var sb = new Storyboard();
            sb.Children.Add(fadeOutAnimation);
            Storyboard.SetTarget(fadeOutAnimation, currentSpotlight);
            Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(Path.OpacityProperty));
            // Locals hold the overlay and panel for the completion handler because the static
            // fields are cleared right away, and a later Apply may replace them before the fade
            // ends.
            var callbackSpotlight = currentSpotlight;
            var callbackContainer = currentContainer;
            System.EventHandler completed = null;
            completed = (_, __) =>
            {
                callbackContainer.Children.Remove(callbackSpotlight);
                sb.Completed -= completed;
            };
            sb.Completed += completed;
            sb.Begin();

            currentContainer = null;
            currentSpotlight = null;
        }

        /// <summary>
        /// Stretch None keeps the geometry in container coordinates, and disabled hit testing lets
        /// clicks pass through the overlay to the elements beneath.
        /// </summary>
        private static Path CreateBasicSpotlightPath()
        {
            return new System.Windows.Shapes.Path
            {
                Fill = Brushes.Black,
                Stretch = Media.Stretch.None,
                Opacity = 0.0,
                IsHitTestVisible = false
            };
        }
    }
}
