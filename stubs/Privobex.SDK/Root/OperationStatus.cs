// Stand-in for the maker's SDK: Privobex.OperationStatus and Privobex.StatementProgress (written from their callers in src/Executions:
// ActiveExecutionStatus.cs, VerifyFeedExecution.cs, ImportCloudAssetsExecution.cs). What a running operation is doing, carried by
// the messenger ([SlimSerializable]).
using Privobex.Serialization;

namespace Privobex;

[SlimSerializable]
public sealed class OperationStatus
{
    public OperationStatus()
    {
    }

    public OperationStatus(string name, string? details, int? percentComplete = null, IEnumerable<OperationStatus>? children = null, StatementProgress? progress = null)
    {
        this.Name = name;
        this.Details = details;
        this.PercentComplete = percentComplete;
        this.Children = children?.ToArray() ?? [];
        this.Progress = progress;
    }

    [SlimSerializable]
    public string? Name { get; set; }
    [SlimSerializable]
    public string? Details { get; set; }
    [SlimSerializable]
    public int? PercentComplete { get; set; }
    [SlimSerializable]
    public OperationStatus[] Children { get; set; } = [];
    [SlimSerializable]
    public StatementProgress? Progress { get; set; }

    public override string ToString()
    {
        var text = string.IsNullOrEmpty(this.Details) ? this.Name ?? string.Empty : $"{this.Name}: {this.Details}";
        var percent = this.PercentComplete ?? this.Progress?.PercentComplete;
        return percent is { } p ? $"{text} ({p}%)" : text;
    }
}

/// <summary>Progress of the current statement: a percentage (when known) and a message.</summary>
[SlimSerializable]
public sealed class StatementProgress
{
    public StatementProgress()
    {
    }

    public StatementProgress(int? percentComplete, string? message)
    {
        this.PercentComplete = percentComplete;
        this.Message = message;
    }

    [SlimSerializable]
    public int? PercentComplete { get; set; }
    [SlimSerializable]
    public string? Message { get; set; }

    public override string ToString() => this.PercentComplete is { } p ? $"{this.Message} ({p}%)" : this.Message ?? string.Empty;
}
