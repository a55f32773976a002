/*
 * Turns a space-separated track string into its last word followed by " K", such as "a b c d 5"
 * becoming "5 K". A string with four or fewer words gives null. Null input gives null, and so does
 * any exception.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Rail_Track_Viewer.Converters
{
  class TrackToKolejConverter : IValueConverter
  {
    /// <summary>
    /// Holds the split words in a field, so one converter instance reuses it across every Convert
    /// call.
    /// </summary>
    private string[] trackNameSplitted;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        string trackName = value as string;
        if (value != null)
        {
          trackNameSplitted = trackName.Split(' ');

          if (trackNameSplitted.Length > 4)
          {
            return trackNameSplitted.ElementAt(trackNameSplitted.Length-1) + " K";
          }
          else
          {
            return null;
          }
        }
        else
        {
          return null;
        }
      }
      catch (Exception ex)
      {
        return null;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The binding is display-only, so converting back is rejected.
      throw new NotSupportedException();
    }
  }
}
