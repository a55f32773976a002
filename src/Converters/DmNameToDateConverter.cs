/*
 * Turns a file-name string into a display string by picking two-character slices from it. A name
 * with an underscore uses six characters from each side: "112233_445566" gives "33.22'11
 * 44:55:66". Any other name of seven characters is first padded to eight. Empty, null or too-short
 * input, and any exception, give null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Rail_Track_Viewer.Converters
{
  class DmNameToDateConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        string fileName = value as string;
        if (!string.IsNullOrEmpty(fileName))
        {
          if (fileName.Contains('_'))
          {
            string[] nameParts = fileName.Split('_');

            return nameParts[0].Substring(4, 2) + "." + nameParts[0].Substring(2, 2) + "'" + nameParts[0].Substring(0, 2) + " " + nameParts[1].Substring(0, 2) + ":" + nameParts[1].Substring(2, 2) + ":" + nameParts[1].Substring(4, 2);
          }
          else
          {
            // A seven-character name gains one leading zero: "1234567" becomes "01234567" and
            // yields "23.01. 45:67".
            if (fileName.Length == 7)
            {
              fileName = fileName.PadLeft(8, '0');
            }

            return fileName.Substring(2, 2) + "." + fileName.Substring(0, 2) + ". " + fileName.Substring(4, 2) + ":" + fileName.Substring(6, 2);
          }
        }
      }
      catch (Exception ex)
      {
        return null;
      }

      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The binding is display-only, so converting back is rejected.
      throw new NotSupportedException();
    }
  }
}
