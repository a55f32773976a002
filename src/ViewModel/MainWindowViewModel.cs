/*
 * Loads image records from a semicolon-separated CSV that sits beside the user's chosen file. It
 * exposes them as a list, a selected record and that record's image path. Setting the selected
 * record sets Image, and MainWindow draws the picture when Image changes. The forward and backward
 * commands step through the list on a worker thread with a pause of Speed milliseconds between
 * steps. The two seeking flags are shared between that worker and any new command call, so a
 * second press stops a running playback.
 */
using Rail_Track_Viewer.LocalTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Rail_Track_Viewer.ViewModel
{
  class MainWindowViewModel : INotifyPropertyChanged
  {
    private string _imgDirectory;
    /// <summary>
    /// Stays open after loading and is closed only when the next load starts.
    /// </summary>
    private FileStream _csvFileStream;

    private ICommand _openCommand;
    private ICommand _backwardCommand;
    private ICommand _forwardCommand;

    private bool _isSeekingForward;
    private bool _isSeekingBackward;

    private ImgInfo _selectedPhotoInfoItem;
    private List<ImgInfo> _photoInfoItems;
    private string _image;
    private int _speed = 40; // 25 fps

    public event PropertyChangedEventHandler PropertyChanged;

    public ICommand OpenCommand
    {
      get
      {
        if (_openCommand == null)
        {
          _openCommand = new RelayCommandAsync(
            p => Task.Run(
              () => {
                // Assigning the list first raises PhotoInfoItems, and the window selects the first
                // row. Setting SelectedPhotoInfoItem afterwards also updates Image.
                PhotoInfoItems = getPhotoInfo(p as string);

                if (PhotoInfoItems != null && PhotoInfoItems.Count() > 0)
                {
                  this.SelectedPhotoInfoItem = PhotoInfoItems.First();
                }
              }),
            p => true);
        }

        return _openCommand;
      }
    }

    public ICommand BackwardCommand
    {
      get
      {
        if (_backwardCommand == null)
        {
          _backwardCommand = new RelayCommandAsync(
            p => Task.Run(
              () => {
                try
                {
                  // While either seek runs, this press clears both flags and returns. The running
                  // loop sees the cleared flag after its next step and breaks.
                  if (this.IsSeekingForward || this.IsSeekingBackward)
                  {
                    this.IsSeekingForward = false;
                    this.IsSeekingBackward = false;
                
                    return;
                  }

                  if (PhotoInfoItems != null && PhotoInfoItems.Count() > 0)
                  {
                    this.IsSeekingBackward = true;

                    if (SelectedPhotoInfoItem == null)
                    {
                      this.SelectedPhotoInfoItem = PhotoInfoItems.Last();
                    }

                    // Starts at the current item, so the first step re-shows it after one pause.
                    // From index 3 it visits 3, 2, 1, 0, about 160 ms at the default speed.
                    for (int index = PhotoInfoItems.IndexOf(this.SelectedPhotoInfoItem); index >= 0; index--)
                    {
                      Thread.Sleep(this.Speed);

                      this.SelectedPhotoInfoItem = PhotoInfoItems[index];

                      // Checked after each step, so a stop takes effect within one pause.
                      if (!this.IsSeekingBackward) break;
                    }

                    // Clears the flag when the loop reaches index 0 as well as after a break, so
                    // the next press starts a new playback rather than acting as a stop.
                    this.IsSeekingBackward = false;
                  }
                }
                catch (Exception ex)
                {
                }
              }),
            p => true);
        }

        return _backwardCommand;
      }
    }

    public ICommand ForwardCommand
    {
      get
      {
        if (_forwardCommand == null)
        {
          _forwardCommand = new RelayCommandAsync(
            p => Task.Run(
              () => {
                try
                {
                  if (this.IsSeekingBackward || this.IsSeekingForward)
                  {
                    this.IsSeekingBackward = false;
                    this.IsSeekingForward = false;

                    return;
                  }

                  if (PhotoInfoItems != null && PhotoInfoItems.Count() > 0)
                  {
                    this.IsSeekingForward = true;

                    if (SelectedPhotoInfoItem == null)
                    {
                      // With nothing selected, forward playback starts at the first record.
                      this.SelectedPhotoInfoItem = PhotoInfoItems.First();
                    }

                    // Mirrors the backward loop and ends after the last index.
                    for (int index = PhotoInfoItems.IndexOf(this.SelectedPhotoInfoItem); index < PhotoInfoItems.Count(); index++)
                    {
                      Thread.Sleep(this.Speed);

                      this.SelectedPhotoInfoItem = PhotoInfoItems[index];

                      if (!this.IsSeekingForward) break;
                    }

                    this.IsSeekingForward = false;
                  }
                }
                catch (Exception ex)
                {
                }
              }),
            p => true);
        }

        return _forwardCommand;
      }
    }

    public string AssemblyVersion
    {
      get
      {
        // Returns the executing assembly's version, or an empty string when no assembly is found.
        var assembly = Assembly.GetExecutingAssembly();

        if (assembly != null)
        {
          return assembly.GetName().Version.ToString();
        }
        else
        {
          return "";
        }
      }
    }

    /// <summary>
    /// Written from worker threads and the command thread without locking. Its only use is as a
    /// stop signal between them.
    /// </summary>
    public bool IsSeekingForward
    {
      get { return _isSeekingForward; }
      set
      {
        _isSeekingForward = value;

        this.onPropertyChanged("IsSeekingForward");
      }
    }

    public bool IsSeekingBackward
    {
      get { return _isSeekingBackward; }
      set
      {
        _isSeekingBackward = value;

        this.onPropertyChanged("IsSeekingBackward");
      }
    }

    public ImgInfo SelectedPhotoInfoItem
    {
      get { return _selectedPhotoInfoItem; }
      set
      {
        _selectedPhotoInfoItem = value;

        // A null selection leaves Image as it was, so the last picture stays shown.
        if (_selectedPhotoInfoItem != null)
        {
          try
          {
            // Image is set before SelectedPhotoInfoItem raises its own change, so listeners see
            // the new path first.
            this.Image = _selectedPhotoInfoItem.Path;
          }
          catch (Exception ex)
          {
            // chyba
            MessageBox.Show(
              "Nepodařilo se načíst fotografii.",
              "Rail Track Viewer",
              MessageBoxButton.OK,
              MessageBoxImage.Information
            );
          }
        }

        this.onPropertyChanged("SelectedPhotoInfoItem");
      }
    }

    /// <summary>
    /// Setting the list raises the change on the setting thread, which is a Task.Run worker when
    /// called from OpenCommand.
    /// </summary>
    public List<ImgInfo> PhotoInfoItems
    {
      get { return _photoInfoItems; }
      set
      {
        _photoInfoItems = value;

        this.onPropertyChanged("PhotoInfoItems");
      }
    }

    public string Image
    {
      get { return _image; }
      set
      {
        _image = value;

        this.onPropertyChanged("Image");
      }
    }

    /// <summary>
    /// Milliseconds to sleep between playback steps.
    /// </summary>
    public int Speed
    {
      get { return _speed; }
      set
      {
        _speed = value;

        this.onPropertyChanged("Speed");
      }
    }

    /// <summary>
    /// Returns an empty list when no CSV is found; when reading fails, the rows read before the
    /// failure are returned.
    /// </summary>
    private List<ImgInfo> getPhotoInfo(string filePath)
    {
      List<ImgInfo> result = new List<ImgInfo>();
      try
      {
        // Releases the stream from any earlier load before the new file is opened.
        if (_csvFileStream != null) {
          _csvFileStream.Close();
          _csvFileStream.Dispose();
          _csvFileStream = null;
        }

        // vyhodnoti csv
        filePath = (from csv in Directory.GetFiles(Path.GetDirectoryName(filePath), "*.csv") select csv).FirstOrDefault();

        // The path passed in is used only for its directory. The first *.csv found there is read,
        // and with no CSV an empty list is returned.
        if (!string.IsNullOrEmpty(filePath))
        {
          _csvFileStream = new FileStream(
            filePath,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read
          );

          StreamReader streamReader = new StreamReader(_csvFileStream);

          // Reads the header with the reader's default encoding only to detect the format.
          string firstRow = streamReader.ReadLine();

          string type;
          if (firstRow.Contains(";DMFILE")) {
            type = "TVSS";
          }
          else if (firstRow.Contains("DM;QMP")) {
            type = "FIR";
          }
          else {
            type = "TVSS_old"; 
          }

          // The TVSS formats are reopened with the Windows-1250 encoding, and the header is
          // skipped again. FIR keeps the first reader, which is already past its header.
          if (type == "TVSS" || type == "TVSS_old") {
            _csvFileStream.Close();
            _csvFileStream.Dispose();
            _csvFileStream = null;

            _csvFileStream = new FileStream(
              filePath,
              FileMode.Open,
              FileAccess.Read,
              FileShare.Read
            );
            streamReader = new StreamReader(
              _csvFileStream,
              System.Text.Encoding.GetEncoding("Windows-1250")
            );

            streamReader.ReadLine();
          }

          // Image paths are built relative to the CSV's own folder.
          _imgDirectory = Path.GetDirectoryName(filePath);

          switch (type)
          {
            case "TVSS":
              while (!streamReader.EndOfStream)
              {
                string[] values = streamReader.ReadLine().Split(';');

                if (values.Length > 1)
                { // posledni radek muze byt prazdny
                  // TVSS names images by the zero-padded ID from column 0: "42" becomes
                  // "000000042.jpg". Column 0 that is not numeric throws, and the load ends.
                  result.Add(new ImgInfo()
                  {
                    Dm = values[6],
                    QmpId = values[0],
                    Img = values[0],
                    Line = values[1],
                    Track = values[2],
                    Kilometer = values[3],
                    Latitude = values[4],
                    Longitude = values[5],
                    Path = Path.Combine(_imgDirectory, Convert.ToInt32(values[0]).ToString("000000000") + ".jpg"), 
                  });
                }
              }
              break;

            case "TVSS_old":
              while (!streamReader.EndOfStream)
              {
                string[] values = streamReader.ReadLine().Split(';');

                if (values.Length > 1)
                { // posledni radek muze byt prazdny
                  // The old TVSS format uses column 0 unchanged as the file name and sets no Dm.
                  result.Add(new ImgInfo()
                  {
                    QmpId = values[0],
                    Img = values[0],
                    Line = values[1],
                    Track = values[2],
                    Kilometer = values[3],
                    Latitude = values[4],
                    Longitude = values[5],
                    Path = Path.Combine(_imgDirectory, values[0] + ".jpg"), 
                  });
                }
              }
              break;

            case "FIR":
              while (!streamReader.EndOfStream)
              {
                string[] values = streamReader.ReadLine().Split(';');

                if (values.Length > 1)
                { // posledni radek muze byt prazdny
                  // FIR columns are shifted by two, with Dm in column 0 and QmpId in column 1. The
                  // image name is "img" plus column 2, so "7" maps to "img7.jpg".
                  result.Add(new ImgInfo()
                  {
                    Dm = values[0],
                    QmpId = values[1],
#pragma warning disable CS0618 // Type or member is obsolete
                    Img = values[2],
#pragma warning restore CS0618 // Type or member is obsolete
                    Line = values[3],
                    Track = values[4],
                    Kilometer = values[5],
                    Latitude = values[6],
                    Longitude = values[7],
                    Path = Path.Combine(_imgDirectory, "img" + values[2] + ".jpg"),
                  });
                }
              }
              break;
          }

          return result;
        }
      }
      catch (Exception ex)
      {
        // Any error, including a missing header or a bad row, ends here and shows a message; the
        // rows read before it are returned.
        MessageBox.Show(
          "Nepodařilo se načíst celý soubor.",
          "Rail Track Viewer",
          MessageBoxButton.OK,
          MessageBoxImage.Information
        );
      }

      // Reached after a caught exception, so the list holds only the rows parsed before the
      // failure.
      return result;
    }

    private void onPropertyChanged([CallerMemberName] string propertyName = null)
    {
      // Copies the handler before the null check, so a subscriber removed on another thread cannot
      // null it between the check and the call.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
