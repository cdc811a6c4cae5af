/*
 * Rejects any edit that leaves unparseable text and copies each parseable text into Value.
 */
namespace CustomControls_WinX86
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;


    public class DoubleTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(DoubleTextBox), new PropertyMetadata(0.0));

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            TextBox box = this;

            double d = -1;
            // Parses with the current culture; on failure the inserted characters of the first
            // change are cut back out, so typing "a" after "12" removes the "a" at offset 2.
            // Setting Text runs this method again on the restored text.
            if (!double.TryParse(box.Text, out d))
            {
                TextChange lastChange = e.Changes.ElementAt(0);
                int addedLength = lastChange.AddedLength;
                int offset = lastChange.Offset;
                box.Text = box.Text.Remove(offset, addedLength);
            }
            else
            {
                this.Value = Double.Parse(this.Text);
            }

            base.OnTextChanged(e);
        }
    }
}
