// Stand-in for MvvmCross 4 (no registry serves it): view models, commands, navigation requests and the application.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using MvvmCross.Platform;
using MvvmCross.Platform.Plugins;

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("Not a property expression: " + property, nameof(property));
            }
            RaisePropertyChanged(member.Member.Name);
        }

        public void RaisePropertyChanged(string whichProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));
        }
    }

    public interface IMvxViewModel
    {
    }

    // What a view model asks the views to show.
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType)
        {
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; private set; }
    }

    // Registered by the platform host: shows the view for a request, closes the view of a view model.
    public interface IMvxViewDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);

        bool Close(IMvxViewModel viewModel);
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
    }

    // Builds the view model of a request with constructor injection.
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            return (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
        }
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        protected bool ShowViewModel<TViewModel>() where TViewModel : IMvxViewModel
        {
            return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel)));
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            return Mvx.Resolve<IMvxViewDispatcher>().Close(viewModel);
        }
    }

    public interface IMvxCommand : ICommand
    {
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action execute;

        public MvxCommand(Action execute)
        {
            this.execute = execute;
        }

        // Always executable, so the state never changes.
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            this.execute();
        }
    }

    public interface IMvxAppStart
    {
        void Start();
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public void Start()
        {
            Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel)));
        }
    }

    public abstract class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }
}
