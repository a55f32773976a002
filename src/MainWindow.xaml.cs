/*
 * Code-behind for the main window, which hands its data to MainWindowViewModel and reacts to two
 * of its change notifications. The view model raises those notifications from background tasks, so
 * the handler marshals the control updates onto the window's dispatcher. The Open button shows a
 * file dialog and passes the chosen path to the view model's OpenCommand.
 */
using Rail_Track_Viewer.ViewModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

using Microsoft.Win32;
using System;
using Rail_Track_Viewer.LocalTypes;
using System.Windows.Threading;

namespace Rail_Track_Viewer
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    private OpenFileDialog _ofd;

    private MainWindowViewModel _mainViewModel = new MainWindowViewModel();


    public MainWindow()
    {
      _ofd = new OpenFileDialog();

      _ofd.Title = "Open CSV file...";

      DataContext = _mainViewModel;

      // Subscribes before InitializeComponent, so no change the view model raises while the
      // controls are built is missed.
      _mainViewModel.PropertyChanged += _mainViewModel_PropertyChanged;

      InitializeComponent();
    }

    private void _mainViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Image":
          // Invoke blocks the background task that raised the change until the bitmap is set. The
          // image path must be absolute, or the Uri constructor throws.
          Dispatcher.Invoke(() => { 
            image.Source = new BitmapImage(new Uri(_mainViewModel.Image, UriKind.Absolute));
          }, DispatcherPriority.Render);
          break;

        case "PhotoInfoItems":
          Dispatcher.Invoke(() => {
            // Selecting index 0 moves the list to the first record whenever a new list is loaded.
            listViewPhotoItems.SelectedIndex = 0;
          }, DispatcherPriority.Render);
          break;
      }
    }

    private void buttonOpen_Click(object sender, RoutedEventArgs e)
    {
      // ShowDialog returns a nullable bool, so only an explicit true opens the file.
      if (_ofd.ShowDialog() == true)
      {
        _mainViewModel.OpenCommand.Execute(_ofd.FileName);
      }
    }
  }
}
