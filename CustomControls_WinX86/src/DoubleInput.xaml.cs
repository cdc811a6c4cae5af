/*
 * Edits a double with up and down buttons that add or subtract Interval, 0.1 by default, and
 * converts between that double and text.
 */
namespace CustomControls_WinX86
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for DoubleInput.xaml
    /// </summary>
    public partial class DoubleInput : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(DoubleInput), new PropertyMetadata(0.0));
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(double), typeof(DoubleInput), new PropertyMetadata(0.1));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Interval
        {
            get => (double)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        public DoubleInput()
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

    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleToStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Going through decimal rounds to 10 places, and dividing by a one with 28 decimal
            // places drops trailing zeros. So three 0.1 steps from 0, held as 0.30000000000000004,
            // show as "0.3". NaN, infinity or values beyond decimal's range throw.
            decimal input = Math.Round(System.Convert.ToDecimal((double)value), 10);
            decimal output = input / 1.0000000000000000000000000000m;
            value = System.Convert.ToDouble(output);
            return output.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            double output = 0;
            // NumberStyles.Float takes a sign, a decimal point and an exponent but no group
            // separators, so "1,000" under an English culture fails; failure or a null string
            // gives 0.
            double.TryParse(str, NumberStyles.Float ,culture, out output);
            return output;
        }
    }
}
