// Stand-in for the maker's SDK: Privobex.Security.UserContext, ScopedTask and ITaskChecker (written from their callers in src/:
// FeedCache.cs, AlreFenSdkConfig.cs, Data/AlreFenDatabaseContext.cs, Feeds/*, Notifiers/NotifierMan.cs).
// The signed-in user of the current call (flows with async calls); privileges are decided by the product's ITaskChecker.
using Privobex.Extensibility.UserDirectories;

namespace Privobex.Security;

/// <summary>A secured task of the product (a value of its task enum), optionally limited to one scope such as a feed.</summary>
public readonly struct ScopedTask(Enum task, int? scopeId)
{
    public Enum Task { get; } = task ?? throw new ArgumentNullException(nameof(task));

    /// <summary>The id of the object the task is performed on (a feed id); null for the whole system.</summary>
    public int? ScopeId { get; } = scopeId;

    public override string ToString() => this.ScopeId is { } id ? $"{this.Task} ({id})" : this.Task.ToString();
}

/// <summary>Decides which tasks a user may perform (the product implements it; PrivobexSdkConfig.GetCurrentTaskChecker returns it).</summary>
public interface ITaskChecker
{
    /// <summary>Whether <paramref name="user"/> (null: anonymous) may perform <paramref name="task"/>.</summary>
    bool CanPerformTask(IUserDirectoryUser? user, ref ScopedTask task);
}

/// <summary>The user on whose behalf the current code runs.</summary>
public sealed class UserContext
{
    private static readonly AsyncLocal<UserContext?> current = new();

    private readonly ITaskChecker? taskChecker;

    /// <param name="userInfo">The user; null for an anonymous caller.</param>
    /// <param name="taskChecker">Decides privileges; when null, the product's (PrivobexSdkConfig.GetCurrentTaskChecker()).</param>
    public UserContext(IUserDirectoryUser? userInfo, ITaskChecker? taskChecker = null)
    {
        this.UserInfo = userInfo;
        this.taskChecker = taskChecker;
    }

    /// <summary>The context of the current call, or null outside any (service and background work).</summary>
    public static UserContext? Current => current.Value;

    public IUserDirectoryUser? UserInfo { get; }

    /// <summary>Makes <paramref name="context"/> current for this call and the calls it starts, until the result is disposed.</summary>
    public static IDisposable Enter(UserContext? context)
    {
        var previous = current.Value;
        current.Value = context;
        return new Restore(previous);
    }

    /// <summary>Whether this user may perform the task; false when no task checker is configured.</summary>
    public bool CanPerformTask(ref ScopedTask task)
    {
        var checker = this.taskChecker ?? PrivobexSdkConfig.Current.GetCurrentTaskChecker();
        return checker != null && checker.CanPerformTask(this.UserInfo, ref task);
    }

    private sealed class Restore(UserContext? previous) : IDisposable
    {
        private bool disposed;

        public void Dispose()
        {
            if (this.disposed)
                return;
            this.disposed = true;
            current.Value = previous;
        }
    }
}
