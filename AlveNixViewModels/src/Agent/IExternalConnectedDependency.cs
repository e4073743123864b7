/*
 * Source of connection state. HomeVM refreshes IsConnected, Status and ShowProgress when it raises
 * PropertyChanged.
 */
namespace AlveNix.ViewModels.Agent
{
    using System.ComponentModel;

    public interface IExternalConnectedDependency : INotifyPropertyChanged
    {
        bool IsConnected { get; }
    }
}
