/*
 * Converter that picks a control template for a list row: marker rows get MarkerTemplate,
 * resources with a published category get ResourceChildTemplate, and other values get
 * ResourceTemplate. It serves both single-value and multi-value bindings.
 */
using Dazzle.Logger;
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Dazzle.AppMonitor.WpfUi
{
  public class ListViewLineItemSelector : FrameworkElement, IMultiValueConverter
  {

    public static readonly DependencyProperty MultipleStoresProperty =
    DependencyProperty.Register("MultipleStores", typeof(bool), typeof(IconViewActionCellConverter), new UIPropertyMetadata(false));

    public bool MultipleStores
    {
      get { return (bool)GetValue(MultipleStoresProperty); }
      set { SetValue(MultipleStoresProperty, value); }
    }
    private static readonly DependencyProperty MarkerTemplateProperty =
    DependencyProperty.Register("MarkerTemplate", typeof(ControlTemplate), typeof(IconViewActionCellConverter), new UIPropertyMetadata());

    public ControlTemplate MarkerTemplate
    {
      get { return (ControlTemplate)GetValue(MarkerTemplateProperty); }
      set { SetValue(MarkerTemplateProperty, value); }
    }
    private static readonly DependencyProperty ResourceTemplateProperty =
    DependencyProperty.Register("ResourceTemplate", typeof(ControlTemplate), typeof(IconViewActionCellConverter), new UIPropertyMetadata());

    public ControlTemplate ResourceTemplate
    {
      get { return (ControlTemplate)GetValue(ResourceTemplateProperty); }
      set { SetValue(ResourceTemplateProperty, value); }
    }

    private static readonly DependencyProperty ResourceChildTemplateProperty =
    DependencyProperty.Register("ResourceChildTemplate", typeof(ControlTemplate), typeof(IconViewActionCellConverter), new UIPropertyMetadata());

    public ControlTemplate ResourceChildTemplate
    {
      get { return (ControlTemplate)GetValue(ResourceChildTemplateProperty); }
      set { SetValue(ResourceChildTemplateProperty, value); }
    }

    /// <summary>
    /// The marker test comes first, so a MarkerResource never reaches the resource branch. Only the
    /// first published category is looked at: a resource with at least one gets
    /// ResourceChildTemplate, and one with none falls through to ResourceTemplate.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value is MarkerResource)
      {
        return MarkerTemplate;
      }
      else if (value is Dazzle.Model.IResource)
      {
        var res = value as Dazzle.Model.IResource;

        var cat = res.PublishedCategories.FirstOrDefault();
        if (cat != null)
        {
          if (MultipleStores)
          {
            return ResourceChildTemplate;
          }
          return ResourceChildTemplate;
        }
      }

      return ResourceTemplate;
    }

    /// <summary>
    /// Both ConvertBack overloads throw, so bindings using this converter must be one-way.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Only values[0] is read: a MarkerResource gets MarkerTemplate, and everything else, including
    /// null, gets ResourceTemplate.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values[0] is MarkerResource)
      {
        return MarkerTemplate;
      }
      else
      {
        return ResourceTemplate;
      }
    }
  }

}
