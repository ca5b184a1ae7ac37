/*
 * Converts between a money amount with two decimal places and its bare digits: Convert strips the
 * text to digits, and ConvertBack puts the dot back in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace SymeVik.Converter {
    class StringToMoneyConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            string digits = "";
            string input = (string)value;
            // Only the characters '0' to '9' are kept, so "12.34" becomes "1234".
            for (int i = 0; i < input.Length; i++) {
                char c = input[i];
                if (c >= '0' && c <= '9')
                    digits += c.ToString();
            }
            // Up to four digits are parsed again to drop leading zeros, e.g. "0012" gives "12";
            // longer strings keep their zeros.
            if (!String.IsNullOrWhiteSpace(digits) && digits.Length <= 4) {
                int numeric = int.Parse(digits);
                digits = numeric.ToString();
            }

            return digits;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            string numeric = value.ToString();
            
            if (!String.IsNullOrWhiteSpace(numeric) && numeric.Length <= 4) {
                int intF = int.Parse(numeric);
                numeric = intF.ToString();
            }
            // Padding to at least three characters leaves one digit before the dot: "5" becomes
            // "005".
            if (numeric.Length == 0)
                numeric = "000";
            else if (numeric.Length == 1)
                numeric = "00" + numeric;
            else if (numeric.Length == 2)
                numeric = "0" + numeric;

            char[] charArray = numeric.ToCharArray();
            var list = new List<char>();
            foreach (var item in charArray) {
                list.Add(item);
                // The dot is added once all but two characters are in, so "005" gives "0.05" and
                // "1234" gives "12.34".
                if (list.Count == charArray.Length - 2)
                    list.Add('.');
            }
            numeric = "";
            foreach (var item in list) {
                numeric += item.ToString();
            }
            return numeric;
        }
    }
}
