/*
 * Serves as a base for Prism page view models. It keeps the navigation service given at
 * construction and exposes a notifying Title. It also implements the initialize, navigation and
 * destroy hooks as empty virtual methods for subclasses to override.
 */
using System;
using Prism.Mvvm;
using Prism.Navigation;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ViewModelBase : BindableBase, IInitialize, INavigationAware, IDestructible
    {
        private INavigationService navigationService;
        private string _title;

        protected INavigationService NavigationService
        {
            get => navigationService;
            private set
            {
                // object.Equals handles null on either side, and the private setter means only the
                // constructor assigns the service.
                if (object.Equals(navigationService, value)) return;

                navigationService = value;
                OnPropertyChanged(nameof(NavigationService));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                // The ordinal check runs first, and SetProperty then stores the value and raises
                // the notification.
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                SetProperty(ref _title, value);
            }
        }

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        /// <summary>
        /// This is empty by default; subclasses override it to read the parameters passed when the
        /// page is first navigated to.
        /// </summary>
        public virtual void Initialize(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
