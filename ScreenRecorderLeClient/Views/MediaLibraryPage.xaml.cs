using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ScreenRecorderLeClient.ViewModels;
using ScreenRecorderLeClient.ViewModels.MediaLibrary;
using ScreenRecorderLeClient.Views.Tools;

namespace ScreenRecorderLeClient.Views
{
    /// <summary>
    /// The main window's list of recordings, screenshots and found files.
    /// </summary>
    public partial class MediaLibraryPage : UserControl
    {
        public MediaLibraryPage()
        {
            InitializeComponent();
        }

        private MediaLibraryPageViewModel Library => (MediaLibraryPageViewModel)DataContext;

        private static FileItemViewModel Item(object sender) => (FileItemViewModel)((FrameworkElement)sender).DataContext;

        /// <summary>
        /// GetVideoFiles lists items unloaded; each is loaded when first shown, as the repair
        /// window does with its list.
        /// </summary>
        private void Item_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Item(sender).DisplayName))
            {
                Item(sender).Load();
            }
        }

        /// <summary>
        /// Unchecking one item clears the select-all box, which then must not uncheck the others.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked != true && Library.IsAllChecked)
            {
                Library.OnlyOneUnchecked = true;
                Library.IsAllChecked = false;
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Item(sender).ThisFile.FullName);
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // A fresh editor for each video: view model, player and undo history.
            ViewModelLocator.ReRegisterVideoEditViewModel();
            var editor = App.Locator.VideoEditViewModel;
            editor.InPutPath = Item(sender).ThisFile.FullName;
            editor.MySource = new Uri(editor.InPutPath);
            new VideoEditingWindow { Owner = Window.GetWindow(this) }.ShowDialog();
            // Exports are saved among the recordings.
            Library.GetVideoFiles();
        }

        private void Repair_Click(object sender, RoutedEventArgs e)
        {
            FileItemViewModel.RepairVideoPath = Item(sender).ThisFile.FullName;
            new RepairVideoWindow { Owner = Window.GetWindow(this) }.ShowDialog();
            // The repaired copy is written beside the broken file.
            Library.GetVideoFiles();
        }
    }
}
