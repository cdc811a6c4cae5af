/*
 * Edits an int with up and down buttons that step by Interval, 1 by default, and converts between
 * that int and text in the binding's culture.
 */
namespace CustomControls_WinX86
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;


    /// <summary>
    /// Interaction logic for IntInput.xaml
    /// </summary>
    public partial class IntInput : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(IntInput), new PropertyMetadata(0));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(int), typeof(IntInput), new PropertyMetadata(1));

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int Interval
        {
            get => (int)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        public IntInput()
        {
            InitializeComponent();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            Value += Interval;
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            Value -= Interval;
        }
    }

    [ValueConversion(typeof(int), typeof(string))]
    public class IntToStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast needs a boxed int; a value of any other type throws.
            return ((int)value).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            int output = 0;
            // NumberStyles.Integer allows only surrounding spaces and a leading sign, so "1.5" and
            // "1,000" fail; failure or a null string gives 0, which then becomes Value.
            int.TryParse(str, NumberStyles.Integer, culture, out output);
            return output;
        }
    }
}
