/*
 * Contract exposing a database's single connection object.
 */
namespace DorlaRixBackend.Portable
{
    public interface IDatabase
    {
        IDatabaseConnection Connection { get; }
    }
}
