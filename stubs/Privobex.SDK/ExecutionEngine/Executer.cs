// Stand-in for the maker's SDK: Privobex.ExecutionEngine.Executer.ExecutionFailureException (written from its callers in src/).
namespace Privobex.ExecutionEngine.Executer;

/// <summary>
/// Thrown by a job to end its execution as failed with a message meant for its log.
/// </summary>
public class ExecutionFailureException : Exception
{
    public ExecutionFailureException(string message) : base(message)
    {
    }
    public ExecutionFailureException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
