/*
 * Common base for the view models. It resolves the messenger and the backend from the MvvmCross
 * container and can close its own view. Its ErrorMessage and IsLoading properties notify bindings
 * only when their value changes.
 */
using System;

namespace AlveNix.ViewModels
{
    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;
    using MvvmCross.Plugins.Messenger;
    using DorlaRixBackend.Portable;
    

    public class BaseViewModel : MvxViewModel
    {
        private string errorMessage;

        private bool isLoading; 
            
        protected BaseViewModel()
            : base()
        {
        }
           
        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        protected IDorlaRix DorlaRix
        {
            get
            {
                return Mvx.Resolve<IDorlaRix>();
            }
        }

        protected IMvxMessenger MessageHub
        {
            get
            {
                return Mvx.Resolve<IMvxMessenger>();
            }
        }

        /// <summary>
        /// Asks MvvmCross to close the view of this view model.
        /// </summary>
        public void Close()
        {
            base.Close(this);
        }

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                // The equality check stops a notification when the same value is set again.
                if (this.errorMessage != value)
                {
                    this.errorMessage = value;
                    this.RaisePropertyChanged(() => this.ErrorMessage);
                }
            }
        }

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }
            set
            {
                if (this.isLoading != value)
                {
                    this.isLoading = value;
                    this.RaisePropertyChanged(() => this.IsLoading);
                }
            }
        }

        /// <summary>
        /// Wrappers over RaisePropertyChanged that subclasses such as HomeVM call; the expression
        /// form takes a lambda like () =&gt; this.Status.
        /// </summary>
        protected void FirePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            this.RaisePropertyChanged(property);
        }

        protected void FirePropertyChanged(string whichProperty)
        {
            this.RaisePropertyChanged(whichProperty);
        }
    }
}
