using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using ScreenRecorderLeClient.ViewModels.MediaLibrary;
using ScreenRecorderLeClient.ViewModels.Toast;
using ScreenRecorderLeClient.ViewModels.VideoEditing;
using ScreenRecorderLeClient.Views.Tools;
using ScreenRecorderLeClient.Views.Tools.DoubleEleven;
using System;

namespace ScreenRecorderLeClient.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {/// <summary>
     /// Initializes a new instance of the ViewModelLocator class.
     /// </summary>
        public ViewModelLocator()
        {
            // Must run before any getter below, because ServiceLocator.Current resolves through
            // SimpleIoc.Default only after this call.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Each type is registered once. Getters that call GetInstance without a key get the
            // same cached instance every time.
            SimpleIoc.Default.Register<MainWindowViewModel>();
            SimpleIoc.Default.Register<MediaLibraryPageViewModel>();
            SimpleIoc.Default.Register<RepairWindowViewModel>();
            SimpleIoc.Default.Register<DoubleElevenViewModel>();
            SimpleIoc.Default.Register<LimitToastViewModel>();
            SimpleIoc.Default.Register<ConfigRecordLimitViweModel>();
            SimpleIoc.Default.Register<BuyOnceViewModel>();
            SimpleIoc.Default.Register<FileItemViewModel>();
            SimpleIoc.Default.Register<VideoEditViewModel>();
            SimpleIoc.Default.Register<ViewModels.VideoEditing.OverrideMediaElement>();
            SimpleIoc.Default.Register<ViewModels.VideoEditing.OverrideSlider>();
        }

        public DoubleElevenViewModel DoubleElevenVM
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DoubleElevenViewModel>();
            }
        }
        public MainWindowViewModel MainWindowViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainWindowViewModel>();
            }
        }
        public MediaLibraryPageViewModel MediaLibraryPageViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MediaLibraryPageViewModel>();
            }
        }
        public ViewModels.Toast.LimitToastViewModel LimitToastViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LimitToastViewModel>();
            }
        }
        public ViewModels.Toast.ConfigRecordLimitViweModel ConfigRecordLimitViweModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ConfigRecordLimitViweModel>();
            }
        }
        public ViewModels.Toast.BuyOnceViewModel BuyOnceViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<BuyOnceViewModel>();
            }
        }
        public RepairWindowViewModel RepairWindowViewModel
        {
            get
            {
                // SimpleIoc builds a separate instance on every read and keeps none of them. Each
                // repair window therefore gets a fresh list of recordings and no earlier
                // selection.
                return SimpleIoc.Default.GetInstanceWithoutCaching<RepairWindowViewModel>();
            }
        }
        public VideoEditViewModel VideoEditViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<VideoEditViewModel>();
            }
        }
        public ViewModels.VideoEditing.OverrideMediaElement OverrideMediaElement
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ViewModels.VideoEditing.OverrideMediaElement>();
            }
        }
        public ViewModels.VideoEditing.OverrideSlider OverrideSlider
        {
            get
            {
                return ServiceLocator.Current.GetInstance< ViewModels.VideoEditing.OverrideSlider >();
            }
        }

        /// <summary>
        /// Unregistering drops the cached instances. After re-registering, the next getter call
        /// builds a new VideoEditViewModel and OverrideMediaElement instead of reusing the old
        /// ones, and undo starts from an empty history.
        /// </summary>
        public static void ReRegisterVideoEditViewModel()
        {
            SimpleIoc.Default.Unregister<ScreenRecorderLeClient.ViewModels.VideoEditing.VideoEditViewModel>();
            SimpleIoc.Default.Register<ScreenRecorderLeClient.ViewModels.VideoEditing.VideoEditViewModel>();
            SimpleIoc.Default.Unregister<ScreenRecorderLeClient.ViewModels.VideoEditing.OverrideMediaElement>();
            SimpleIoc.Default.Register<ScreenRecorderLeClient.ViewModels.VideoEditing.OverrideMediaElement>();
            TransactionManager.Instance.Clear();
        }




        public static void Cleanup()
        {
        }
        

    }
}
