// Stand-in for the maker's SDK: Privobex.LazyCached<T>, LazyAsync<T>, LazyRegex (written from their callers in src/).
using System.Text.RegularExpressions;

namespace Privobex;

/// <summary>A lazily created value that is created again after it expires or is invalidated.</summary>
public sealed class LazyCached<T>
{
    private readonly Func<T> factory;
    private readonly TimeSpan? expiration;
    private readonly object sync = new();
    private (T Value, DateTime Created)? current;

    public LazyCached(Func<T> factory) => this.factory = factory;

    public LazyCached(Func<T> factory, TimeSpan expiration)
    {
        this.factory = factory;
        this.expiration = expiration;
    }

    public T Value
    {
        get
        {
            lock (this.sync)
            {
                if (this.current is not { } c || (this.expiration is { } e && DateTime.UtcNow - c.Created >= e))
                    this.current = c = (this.factory(), DateTime.UtcNow);
                return c.Value;
            }
        }
    }

    public void Invalidate()
    {
        lock (this.sync)
            this.current = null;
    }
}

/// <summary>A value created once, either synchronously or on an asynchronous path.</summary>
public sealed class LazyAsync<T>
{
    private readonly Func<T> factory;
    private readonly Func<Task<T>> asyncFactory;
    private readonly object sync = new();
    private Task<T>? task;

    public LazyAsync(Func<T> getValue, Func<Task<T>> getValueAsync)
    {
        this.factory = getValue;
        this.asyncFactory = getValueAsync;
    }

    public bool IsValueCreated => this.task is { IsCompletedSuccessfully: true };

    public T Value
    {
        get
        {
            Task<T>? t;
            lock (this.sync)
            {
                t = this.task;
                if (t == null)
                {
                    try
                    {
                        t = this.task = Task.FromResult(this.factory());
                    }
                    catch (Exception ex)
                    {
                        t = Task.FromException<T>(ex);
                    }
                }
            }
            return t.GetAwaiter().GetResult();
        }
    }

    public Task<T> ValueAsync
    {
        get
        {
            lock (this.sync)
                return this.task ??= this.asyncFactory();
        }
    }
}

/// <summary>A regular expression compiled on first use.</summary>
public sealed class LazyRegex
{
    private readonly Lazy<Regex> regex;

    public LazyRegex(string pattern, RegexOptions options = RegexOptions.None) => this.regex = new Lazy<Regex>(() => new Regex(pattern, options));

    public Regex Value => this.regex.Value;

    public bool IsMatch(string input) => this.Value.IsMatch(input);
    public Match Match(string input) => this.Value.Match(input);
    public MatchCollection Matches(string input) => this.Value.Matches(input);
    public string Replace(string input, string replacement) => this.Value.Replace(input, replacement);
    public string Replace(string input, MatchEvaluator evaluator) => this.Value.Replace(input, evaluator);
    public string[] Split(string input) => this.Value.Split(input);
}
