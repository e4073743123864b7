/*
 * Describes one input variable of a job component, whose NewValueAsString returns its value as
 * text.
 */
namespace DorlaRixBackend.Portable
{
    public interface ISoftwareJobComponentVariable
    {
        string DefaultVal { get; }
        string Description { get; }
        bool Direction { get; }
        string Name { get; }
        string Type { get; }

        string NewValueAsString();
    }
}
