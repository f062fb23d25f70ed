/*
 * Picks a data template for a combo box item by where its container sits: containers nested inside
 * a ComboBoxItem get DropDownTemplate, and any other container gets SelectedTemplate.
 */
namespace FenriRix.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropDownTemplate { get; set; }

        public DataTemplate SelectedTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (GetVisualParent<ComboBoxItem>(container) != null)
            {
                return this.DropDownTemplate;
            }
            else
            {
                return this.SelectedTemplate;
            }
        }

        public static T GetVisualParent<T>(object childObject) where T : Visual
        {
            DependencyObject child = childObject as DependencyObject;
            // Walks up the visual tree, counting the start object itself, until a T is found; the
            // result is null when the input is not a DependencyObject or no ancestor matches.
            while ((child != null) && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }

            return child as T;
        }
    }
}
