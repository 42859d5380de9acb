/*
 * Multi-value converter that picks a control template for a category line in a tree, using the
 * category in values[0]; any other value there gets CategoryTopTemplate. The templates are
 * dependency properties, so they can be set in XAML.
 */
using Dazzle.Logger;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Dazzle.AppMonitor.WpfUi
{
  class CategoryLineItemSelector : FrameworkElement, IMultiValueConverter
  {

    public ControlTemplate CategoryTopTemplate
    {
      get { return (ControlTemplate)GetValue(CategoryTopTemplateProperty); }
      set { SetValue(CategoryTopTemplateProperty, value); }
    }
    static readonly DependencyProperty CategoryTopTemplateProperty =
    DependencyProperty.Register("CategoryTopTemplate", typeof(ControlTemplate), typeof(IconViewActionCellConverter), new UIPropertyMetadata());

    public ControlTemplate CategoryFolderTemplate
    {
      get { return (ControlTemplate)GetValue(CategoryFolderTemplateProperty); }
      set { SetValue(CategoryFolderTemplateProperty, value); }
    }
    static readonly DependencyProperty CategoryFolderTemplateProperty =
    DependencyProperty.Register("CategoryFolderTemplateProperty", typeof(ControlTemplate), typeof(IconViewActionCellConverter), new UIPropertyMetadata());

    public ControlTemplate CategorySubCatTemplate
    {
      get { return (ControlTemplate)GetValue(CategorySubCatTemplateProperty); }
      set { SetValue(CategorySubCatTemplateProperty, value); }
    }
    static readonly DependencyProperty CategorySubCatTemplateProperty =
    DependencyProperty.Register("CategorySubCatTemplateProperty", typeof(ControlTemplate), typeof(IconViewActionCellConverter), new UIPropertyMetadata());
    /// <summary>
    /// A category with subcategories is flagged folderCat and gets the folder template when it has
    /// a grandparent or its parent is a folder. A category whose parent is a folder is flagged too
    /// and gets the folder template; otherwise the top template is returned. Because the flag is
    /// written here and read from the parent, a child's result can depend on its parent having been
    /// converted first.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Expects the category first and the view model second; a non-category value gives the top template.
      var cat = values[0] as StoreTreeCategory;
      var rvm = values[1] as RuntimeViewModel;

      if (cat != null)
      {
        if (cat.Categories.Count > 0)
        {
          cat.folderCat = true;
          if (cat.Parent.Parent != null || cat.Parent.folderCat == true)
          {
            return CategoryFolderTemplate;
          }

        }
        
        if (cat.Parent.folderCat)
        {
          cat.folderCat = true;
          return CategoryFolderTemplate;
         
        }
        return CategoryTopTemplate;

      }
      else
        return CategoryTopTemplate;
    }

    /// <summary>
    /// One-way only: converting back throws.
    /// </summary>
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

}
