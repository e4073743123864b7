/*
 * Contract for running a text search and for showing notifications.
 */
namespace DorlaRixBackend.Portable
{
    public interface ISearch 
    {
        void DoSearch(string searchText);

        void ShowNotifications();
    }
}
