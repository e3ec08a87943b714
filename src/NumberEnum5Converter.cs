/*
 * Converts between one radio button's IsChecked and the shared NumberEnum5 value; the button's own
 * value is named in ConverterParameter.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DataGuitarist
{
    /// <summary>
    /// ラジオボタンの IsChecked と CRadioButtonBinging5.NumValue の変換
    /// ConverterParameter がそのボタンの NumberEnum5 の名前。チェックされたボタンだけが NumValue を設定する
    /// </summary>
    public class NumberEnum5Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unchecking returns Binding.DoNothing, so only the newly checked button writes the
            // value.
            return true.Equals(value) ? Enum.Parse(typeof(NumberEnum5), (string)parameter) : Binding.DoNothing;
        }
    }
}
