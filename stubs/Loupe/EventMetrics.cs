// Stand-in for the Loupe agent: Gibraltar.Agent.Metrics event metrics (written from their caller src/Extensions/FileSystems/LoupeWrappedFileSystem.cs).
// The agent keeps each written sample in the running session (here: in memory, read through SessionMetrics).
using System.Collections.Concurrent;
using System.Reflection;
using Gibraltar.Agent.Metrics;

namespace Gibraltar.Agent
{
    /// <summary>
    /// One written event metric: its definition names and the value of each [EventMetricValue] member.
    /// </summary>
    public sealed record MetricSample(string Namespace, string Category, string Name, DateTimeOffset Timestamp, IReadOnlyDictionary<string, object?> Values);

    /// <summary>
    /// The samples recorded in this session, oldest first (at most the last 10 000).
    /// </summary>
    public static class SessionMetrics
    {
        private static readonly ConcurrentQueue<MetricSample> samples = new();

        public static IReadOnlyCollection<MetricSample> Samples => samples;

        internal static void Add(MetricSample sample)
        {
            samples.Enqueue(sample);
            while (samples.Count > 10000)
                samples.TryDequeue(out _);
        }
    }
}

namespace Gibraltar.Agent.Metrics
{
    public enum SummaryFunction { Average, Sum, RunningAverage, RunningSum, Count }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public sealed class EventMetricAttribute(string namespaceName, string categoryName, string counterName) : Attribute
    {
        public string NamespaceName { get; } = namespaceName;
        public string CategoryName { get; } = categoryName;
        public string CounterName { get; } = counterName;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class EventMetricValueAttribute(string name, SummaryFunction summaryFunction, string? unitCaption) : Attribute
    {
        public string Name { get; } = name;
        public SummaryFunction SummaryFunction { get; } = summaryFunction;
        public string? UnitCaption { get; } = unitCaption;
        public string? Caption { get; set; }
    }

    public static class EventMetric
    {
        /// <summary>
        /// Records one sample of the [EventMetric] object: the value of each [EventMetricValue]
        /// property or field, read now. Durations are kept in milliseconds.
        /// </summary>
        public static void Write(object metricData)
        {
            ArgumentNullException.ThrowIfNull(metricData);
            var type = metricData.GetType();
            var definition = type.GetCustomAttribute<EventMetricAttribute>() ?? throw new ArgumentException($"{type.Name} has no EventMetric attribute.");
            var values = new Dictionary<string, object?>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var member in type.GetMembers(flags))
            {
                var valueAttribute = member.GetCustomAttribute<EventMetricValueAttribute>();
                if (valueAttribute == null)
                    continue;
                object? value = member switch
                {
                    PropertyInfo p => p.GetValue(metricData),
                    FieldInfo f => f.GetValue(metricData),
                    MethodInfo m => m.Invoke(metricData, null),
                    _ => null
                };
                values[valueAttribute.Name] = value is TimeSpan t ? t.TotalMilliseconds : value;
            }
            SessionMetrics.Add(new MetricSample(definition.NamespaceName, definition.CategoryName, definition.CounterName, DateTimeOffset.Now, values));
        }
    }
}
