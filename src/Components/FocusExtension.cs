using System.Windows;

namespace GALVOTIX.Authenticator.Components
{
    /// <summary>
    /// IsFocused: a bound bool that gives its element the focus when it changes to true.
    /// </summary>
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached(
            "IsFocused", typeof(bool), typeof(FocusExtension), new PropertyMetadata(false, OnIsFocusedChanged));

        public static bool GetIsFocused(DependencyObject element) => (bool)element.GetValue(IsFocusedProperty);

        public static void SetIsFocused(DependencyObject element, bool value) => element.SetValue(IsFocusedProperty, value);

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && d is UIElement element)
            {
                element.Focus();
            }
        }
    }
}
