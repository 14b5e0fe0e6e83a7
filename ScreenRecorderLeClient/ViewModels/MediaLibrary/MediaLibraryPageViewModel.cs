/*
 * Backs the media library page by listing image, audio and video files from two folders as
 * FileItemViewModel items in FilteredMediaFiles: a found-files temp folder and the recordings
 * folder under the configured default path. Files are classed by MIME type and added newest first,
 * folder by folder. When the found-files folder yields any file, the items are re-sorted together
 * and the collection is replaced, with a change notice. Commands check or uncheck every item, or
 * delete the checked files after a confirmation dialog and then reload. Both reload methods reset
 * IsAllChecked and HasSelectedFiles to false before filling the list.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ScreenRecorderLeClient.Classes;
using ScreenRecorderLeClient.Classes.ABTest;
using ScreenRecorderLeClient.Views.Tools;
using ScreenRecorderPlus.Core.Classes;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace ScreenRecorderLeClient.ViewModels.MediaLibrary
{
    public class MediaLibraryPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for HasSelectedFiles; it is written only through the property, so every
        /// change raises a notification.
        /// </summary>
        bool hasSelectedFiles;

        /// <summary>
        /// The list the view binds to. Each reload clears it, and a reload may replace it with a
        /// sorted copy, so a reference kept across a reload can point at a stale collection.
        /// </summary>
        public ObservableCollection<FileItemViewModel> FilteredMediaFiles { get; set; }

        /// <summary>
        /// Backing field for IsAllChecked, written only through its property.
        /// </summary>
        bool isAllChecked;

        public bool HasSelectedFiles
        {
            get
            {
                return hasSelectedFiles;
            }
            set
            {
                hasSelectedFiles = value;
                RaisePropertyChanged(() => HasSelectedFiles);
            }
        }

        public bool IsAllChecked
        {
            get
            {
                return isAllChecked;
            }
            set
            {
                isAllChecked = value;
                RaisePropertyChanged(() => IsAllChecked);
            }
        }

        /// <summary>
        /// When true, the next AllUnchecked call only resets this flag to false and leaves every
        /// item as it is; nothing in this class sets it to true.
        /// </summary>
        public bool OnlyOneUnchecked { get; set; }  //仅单个项目没选

        public RelayCommand IsAllCheckedCommand { get; private set; }

        public RelayCommand IsAllUncheckedCommand { get; private set; }

        public RelayCommand DeleteAllSelectedFile { get; private set; }

        public RelayCommand FindCommand { get; set; }


        /// <summary>
        /// Starts with an empty list and wires the commands; nothing is loaded until GetVideoFiles
        /// or ReloadUI is called.
        /// </summary>
        public MediaLibraryPageViewModel()
        {
            FilteredMediaFiles = new ObservableCollection<FileItemViewModel>();

            IsAllCheckedCommand = new RelayCommand(AllChecked);

            IsAllUncheckedCommand = new RelayCommand(AllUnchecked);

            DeleteAllSelectedFile = new RelayCommand(DeleteAllSelected);
        }

        /// <summary>
        /// Deletes every checked file from disk once the user confirms, then rebuilds the list.
        /// With nothing checked it returns without showing the dialog.
        /// </summary>
        private void DeleteAllSelected()
        {
            var count = FilteredMediaFiles.Count(f => f.IsChecked);
            if (count > 0)
            {

                AskDeleteWindow askDeleteWindow = new AskDeleteWindow()
                {
                    Owner = Application.Current.MainWindow,
                };
                // The main window's mask grid is shown while the modal dialog is open and hidden
                // once ShowDialog returns.
                ViewSingletonProvider.GetInstance.Main.gdMask.Visibility = Visibility.Visible;
                askDeleteWindow.ShowDialog();
                ViewSingletonProvider.GetInstance.Main.gdMask.Visibility = Visibility.Hidden;
                // DialogResult is a nullable bool; only an explicit true goes on, so closing the
                // dialog any other way keeps the files.
                if (askDeleteWindow.DialogResult == true)
                {
                    foreach (var item in FilteredMediaFiles)
                    {
                        if (item.IsChecked)
                        {
                            try
                            {

                                // A file that can't be deleted is skipped silently and the loop
                                // goes on; the file stays on disk, so the reload below lists it
                                // again.
                                item.ThisFile.Delete();
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }

                    // Rebuilds the list from disk so deleted files drop out and the check flags
                    // reset; the returned list is not used here.
                    GetVideoFiles();
                }
            }
        }

        /// <summary>
        /// Clears every item's check mark, unless OnlyOneUnchecked is set, in which case only that
        /// flag is cleared.
        /// </summary>
        private void AllUnchecked()
        {
            if (OnlyOneUnchecked)
            {
                OnlyOneUnchecked = false;
                return;
            }
            foreach (var item in FilteredMediaFiles)
            {
                item.IsChecked = false;
            }
            HasSelectedFiles = FilteredMediaFiles.Count(f => f.IsChecked) > 0;
        }

        private void AllChecked()
        {
            foreach (var item in FilteredMediaFiles)
            {
                item.IsChecked = true;
            }
            // For an empty list no item is checked, so HasSelectedFiles stays false.
            HasSelectedFiles = FilteredMediaFiles.Count(f => f.IsChecked) > 0;
        }

        /// <summary>
        /// 自动寻找录屏缓存文件
        /// </summary>
        /// <returns></returns>
        public List<FileInfo> GetVideoFiles()
        {
            // The flags are reset and the list is emptied first. Items from the found-files temp
            // folder go in first with IsFind set to true, and items from the recordings folder
            // follow without it.
            IsAllChecked = false;
            HasSelectedFiles = false;
            FilteredMediaFiles.Clear();

            var cachePath = PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFindFiles_temp");
            var videoLists = new List<FileInfo>();
            ScreenRecorderPlus.Core.Utils.Utils.Director(cachePath, videoLists);
            // Files are taken newest first. A file whose MIME type contains none of image, audio
            // or video is left out of the view, but it still stays in the returned list.
            videoLists.OrderByDescending(t => t.CreationTime).ToList().ForEach(f =>
            {
                // The type is looked up from the file's full path; a null result skips the file.
                var mimeType = MimeMapping.GetMimeMapping(f.FullName);
                if (mimeType != null)
                {
                    // Contains is used rather than equality, so subtypes such as image/png or
                    // video/mp4 match; image is tested first.
                    if (mimeType.Contains("image"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            MediaType = MediaFileType.Image,
                            IsFind = true,
                            SortCreatTime = f.CreationTime
                        };
                        FilteredMediaFiles.Add(currentFile);
                    }
                    else if (mimeType.Contains("audio"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            IsFind = true,
                            SortCreatTime = f.CreationTime,
                            MediaType = MediaFileType.Audio
                        };
                        FilteredMediaFiles.Add(currentFile);
                    }
                    else if (mimeType.Contains("video"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            IsFind = true,
                            SortCreatTime = f.CreationTime,
                            MediaType = MediaFileType.Video
                        };

                        FilteredMediaFiles.Add(currentFile);
                    }
                }

            });

            // Second source: the recordings folder under the configured default path.
            var fileLists = new List<FileInfo>();
            ScreenRecorderPlus.Core.Utils.Utils.Director(Path.Combine(ScreenRecorderPlus.Core.Configs.SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles"), fileLists);
            fileLists.OrderByDescending(t => t.CreationTime).ToList().ForEach(f =>
            {
                var mimeType = MimeMapping.GetMimeMapping(f.FullName);
                if (mimeType != null)
                {
                    if (mimeType.Contains("image"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            MediaType = MediaFileType.Image,
                            SortCreatTime = f.CreationTime
                        };
                        FilteredMediaFiles.Add(currentFile);
                    }
                    else if (mimeType.Contains("audio"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            MediaType = MediaFileType.Audio,
                            SortCreatTime = f.CreationTime
                        };
                        FilteredMediaFiles.Add(currentFile);
                    }
                    else if (mimeType.Contains("video"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            MediaType = MediaFileType.Video,
                            SortCreatTime = f.CreationTime
                        };

                        FilteredMediaFiles.Add(currentFile);
                    }
                }
            });
            //补缺，把长时间录制的录屏丢失的图标补齐
            if (videoLists.Count > 0)
            {
                // The found files are merged into the returned list, which is then ordered newest
                // first by creation time.
                fileLists.AddRange(videoLists);
                fileLists.Sort((x, y) => y.CreationTime.CompareTo(x.CreationTime));
                // Items were added folder by folder, so they are re-sorted as one list by
                // SortCreatTime. This builds a new collection, and the property's auto-setter
                // raises no notice, hence the explicit RaisePropertyChanged. With no found files,
                // only the recordings folder contributes, already newest first.
                FilteredMediaFiles = new ObservableCollection<FileItemViewModel>(FilteredMediaFiles.OrderByDescending(item => item.SortCreatTime));
                this.RaisePropertyChanged("FilteredMediaFiles");
            }
            // When the found-files folder yields nothing, only the recordings folder's files are
            // returned.
            return fileLists;
        }

        /// <summary>
        /// 获取多开的temp文件
        /// </summary>
        /// <returns></returns>
        public List<FileInfo> GetCurrentTempVideoFiles()
        {
            // Returns every file listed under the ScreenRecorderFiles_temp folder, of any type, in
            // the order the listing produced; any exception yields an empty list instead.
            try
            {
                var fileLists = new List<FileInfo>();
                ScreenRecorderPlus.Core.Utils.Utils.Director(PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFiles_temp"), fileLists);
                fileLists.OrderByDescending(t => t.CreationTime).ToList().ForEach(f =>
                {

                    var mimeType = MimeMapping.GetMimeMapping(f.FullName);

                });

                return fileLists;
            }
            catch (Exception)
            {
                return new List<FileInfo>();
            }
        }

        /// <summary>
        /// Rebuilds the list like GetVideoFiles, but with the recordings folder first and Load
        /// called on each recording item before it is added. Found files are added afterwards with
        /// IsFind set and without Load. Nothing is returned.
        /// </summary>
        public void ReloadUI()
        {
            //刷新UI，更新视图数据
            IsAllChecked = false;
            HasSelectedFiles = false;
            FilteredMediaFiles.Clear();
            var lists = new List<FileInfo>();
            ScreenRecorderPlus.Core.Utils.Utils.Director(Path.Combine(ScreenRecorderPlus.Core.Configs.SettingConfigSingletonProvider.GetInstance.DefaultPath, "ScreenRecorderLeClient", "ScreenRecorderFiles"), lists);
            lists.OrderByDescending(t => t.CreationTime).ToList().ForEach(f =>
            {
                var mimeType = MimeMapping.GetMimeMapping(f.FullName);
                if (mimeType != null)
                {
                    if (mimeType.Contains("image"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            MediaType = MediaFileType.Image
                        };
                        // SortCreatTime is set after Load, so the file's creation time is the sort
                        // key even if Load changes it.
                        currentFile.Load();
                        currentFile.SortCreatTime = f.CreationTime;
                        FilteredMediaFiles.Add(currentFile);
                    }
                    else if (mimeType.Contains("audio"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            MediaType = MediaFileType.Audio
                        };
                        currentFile.Load();
                        currentFile.SortCreatTime = f.CreationTime;
                        FilteredMediaFiles.Add(currentFile);
                    }
                    else if (mimeType.Contains("video"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            MediaType = MediaFileType.Video
                        };
                        currentFile.Load();
                        currentFile.SortCreatTime = f.CreationTime;
                        FilteredMediaFiles.Add(currentFile);
                    }
                }

            });
            //自动查询的
            var cachePath = PathUtils.CreateFileDirectoryIfNeed("ScreenRecorderFindFiles_temp");
            var videoLists = new List<FileInfo>();
            ScreenRecorderPlus.Core.Utils.Utils.Director(cachePath, videoLists);
            videoLists.OrderByDescending(t => t.CreationTime).ToList().ForEach(f =>
            {
                var mimeType = MimeMapping.GetMimeMapping(f.FullName);
                if (mimeType != null)
                {
                    if (mimeType.Contains("image"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            MediaType = MediaFileType.Image,
                            IsFind = true,
                            SortCreatTime = f.CreationTime
                        };
                        FilteredMediaFiles.Add(currentFile);
                    }
                    else if (mimeType.Contains("audio"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            IsFind = true,
                            MediaType = MediaFileType.Audio,
                            SortCreatTime = f.CreationTime
                        };
                        FilteredMediaFiles.Add(currentFile);
                    }
                    else if (mimeType.Contains("video"))
                    {
                        var currentFile = new FileItemViewModel
                        {
                            ThisFile = f,
                            IsFind = true,
                            MediaType = MediaFileType.Video,
                            SortCreatTime = f.CreationTime
                        };
                        FilteredMediaFiles.Add(currentFile);
                    }
                }

            });

            //补缺，把长时间录制的录屏丢失的图标补齐
            if (videoLists.Count > 0)
            {
                lists.AddRange(videoLists);
                lists.Sort((x, y) => x.CreationTime.CompareTo(y.CreationTime));
                // As in GetVideoFiles, the view list is rebuilt newest first across both folders
                // into a new collection and announced by name.
                FilteredMediaFiles = new ObservableCollection<FileItemViewModel>(FilteredMediaFiles.OrderByDescending(item => item.SortCreatTime));
                this.RaisePropertyChanged("FilteredMediaFiles");
            }
        }
    }
}
