/*
 * Provides the floating icon used during drags: an Adorner that hosts one ContentControl and is
 * drawn in a given AdornerLayer over an adorned element. The constructor builds the control from
 * the content and template, gives it a scale, skew, rotate and translate transform group, adds
 * itself to the layer and suspends GraphicsGlitchAvoider effects. Detach resumes the effects and
 * removes the adorner from the layer. SetPosition moves the whole adorner through
 * GetDesiredTransform, while SetContentPosition and ScaleCenter change the content's own
 * transforms. FlyingIconArgs only groups public fields that describe an icon animation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Dazzle.Logger;

namespace Dazzle.AppMonitor.WpfUi
{
    public class FlyingIconArgs
    {
        public bool MultipleIcons;
        public IEnumerable<object> DataContextTargets;
        public FrameworkElement IconVisualAncestor;
        public Visual AdornerLayerRoot;
        public FrameworkElement Destination;
        public ControlTemplate IconTemplateForAnimation;
        public Storyboard StoryboardForAnimation;
        public Action AnimationCompleteCallback;
    }

    public class FlyingIconAdorner : Adorner
    {
        private readonly ContentControl contentControl;

        private double left;
        private double top;
        
        /// <summary>
        /// Makes Detach resume effects at most once after the single suspend in the constructor.
        /// </summary>
        private bool suspendedEffects = false;

        private AdornerLayer adornerLayer;
        
        private TranslateTransform contentTranslation;
        private ScaleTransform contentScale;

        public ContentControl ContentControl { get { return contentControl; } }

        public FlyingIconAdorner(object controlContent,         
            ControlTemplate controlTemplate,            
            UIElement adornedElement,
            AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            this.adornerLayer = adornerLayer;

            contentControl = new ContentControl();
            ContentControl.Content = controlContent;
            ContentControl.Template = controlTemplate;

            contentScale = new ScaleTransform(1, 1);
            SkewTransform contentSkew = new SkewTransform(0, 0);
            RotateTransform contentRotate = new RotateTransform(0);
            contentTranslation = new TranslateTransform(0, 0);
            // A TransformGroup applies its children in order: scale, then skew and rotate, then
            // translate last, so the translation is not scaled. Skew and rotate start at zero and
            // are kept in no field.
            TransformGroup xformGroup = new TransformGroup();
            xformGroup.Children.Add(contentScale);
            xformGroup.Children.Add(contentSkew);
            xformGroup.Children.Add(contentRotate);
            xformGroup.Children.Add(contentTranslation);
            ContentControl.RenderTransform = xformGroup;

            // Adding to the layer here means constructing the adorner shows it; Detach must be
            // called to remove it and resume effects.
            this.adornerLayer.Add(this);
            GraphicsGlitchAvoider.SuspendEffects();
            suspendedEffects = true;

        }

        public void SetPosition(double left, double top)
        {
            this.left = left;
            this.top = top;
            // Update makes the layer ask GetDesiredTransform again, so the new left and top take
            // effect.
            if (adornerLayer != null)
            {
                adornerLayer.Update(AdornedElement);
            }
        }

        public void SetContentPosition(Point position)
        {
            SetContentPosition(position.X, position.Y);
        }

        public void SetContentPosition(double left, double top)
        {
            if (contentTranslation != null)
            {
                contentTranslation.X = left;
                contentTranslation.Y = top;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            contentControl.Measure(constraint);
            // The scale centre is reset to the middle of the content on every measure, which
            // overwrites any ScaleCenter value set earlier.
            contentScale.CenterX = ContentControl.DesiredSize.Width / 2;
            contentScale.CenterY = ContentControl.DesiredSize.Height / 2;

            return ContentControl.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ContentControl.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // There is exactly one visual child, so the index is not checked.
            return ContentControl;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup transformGroup = new GeneralTransformGroup();
            // Appends the left and top offset after the layer's own transform for the adorned
            // element.
            transformGroup.Children.Add(base.GetDesiredTransform(transform));
            transformGroup.Children.Add(new TranslateTransform(left, top));
            return transformGroup;
        }

        public void Detach()
        {
            if (suspendedEffects)
            {
                suspendedEffects = false;
                GraphicsGlitchAvoider.ResumeEffects();
            }
            adornerLayer.Remove(this);
           
        }

        public Point ScaleCenter
        {
            get
            {
                return new Point(contentScale.CenterX, contentScale.CenterY);
            }
            set
            {
                contentScale.CenterX = value.X;
                contentScale.CenterY = value.Y;
            }
        }

        public static FrameworkElement SnapshotElement(FrameworkElement icon)
        {
            // A VisualBrush paints the element's live rendering rather than a copied bitmap. The
            // size comes from ActualWidth and ActualHeight, so an element not yet laid out gives a
            // 0x0 snapshot.
            var snapshot = new Canvas()
            {
                Width = icon.ActualWidth,
                Height = icon.ActualHeight,
                Background = new VisualBrush(icon)
            };

            return snapshot;
        }

    }

}
