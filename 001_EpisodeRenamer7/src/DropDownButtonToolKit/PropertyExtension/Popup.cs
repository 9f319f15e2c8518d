/*
 * Declares an attached Background brush property that defaults to Transparent, with the static
 * SetBackground and GetBackground accessors that XAML needs for attached properties.
 */
using System.Windows;
using System.Windows.Media;

namespace DropDownButtonToolKit.PropertyExtension
{
    public class Popup
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.RegisterAttached("Background", typeof(Brush), typeof(Popup), new PropertyMetadata(Brushes.Transparent));
        public static void SetBackground(DependencyObject DepObject, Brush value)
        {
            DepObject.SetValue(BackgroundProperty, value);
        }
        public static Brush GetBackground(DependencyObject DepObject)
        {
            return (Brush)DepObject.GetValue(BackgroundProperty);
        }
    }
}
