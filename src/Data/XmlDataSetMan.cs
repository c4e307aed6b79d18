/*
 * Turns XML row elements into typed row objects. For each row type it compiles, once, a delegate
 * that reads one child element per public property and converts its text. Compiled delegates sit
 * in a frozen dictionary that is replaced, not changed, when a type is added, so lookups take no
 * lock.
 */
using System.Collections.Frozen;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Linq;
using Privobex.Data;

#nullable enable

namespace Privobex.AlreFen.Data;

internal static class XmlDataSetMan
{
    private static FrozenDictionary<Type, Delegate> rowInitializers = FrozenDictionary<Type, Delegate>.Empty;

    public static TTable? DeserializeRow<TTable>(XElement? rowElement)
    {
        if (rowElement == null)
            return default;

        var rowInit = GetRowInitializer<TTable>();
        return rowInit(rowElement);
    }
    public static IList<TTable> DeserializeRows<TTable>(IEnumerable<XElement>? rowElements)
    {
        if (rowElements == null)
            return [];

        var rowInit = GetRowInitializer<TTable>();

        List<TTable> list = [];
        foreach (var element in rowElements)
            list.Add(rowInit(element));

        return list;
    }

    private static Func<XElement, TTable> GetRowInitializer<TTable>()
    {
        // On a miss, the current snapshot is copied, the new delegate is added and a fresh frozen
        // copy is published. If another thread published the same type in between, TryAdd fails,
        // the field keeps that snapshot, and this thread's own delegate is still returned.
        if (!rowInitializers.TryGetValue(typeof(TTable), out var rowInit))
        {
            var dd = rowInitializers.ToDictionary();
            rowInit = BuildRowInitializer<TTable>();

            if (dd.TryAdd(typeof(TTable), rowInit))
                rowInitializers = dd.ToFrozenDictionary();
        }

        return (Func<XElement, TTable>)rowInit;
    }

    private static Func<XElement, TTable> BuildRowInitializer<TTable>()
    {
        var elementParameter = Expression.Parameter(typeof(XElement), "element");
        var getElement = typeof(XElement).GetMethod(nameof(XElement.Element), [typeof(XName)])!;

        // Builds element => new TTable { P = parse(element.Element("P")), ... } over every public
        // instance property, so TTable needs a public parameterless constructor and settable
        // properties, and child element names must match property names exactly.
        return Expression.Lambda<Func<XElement, TTable>>(
            Expression.MemberInit(
                Expression.New(typeof(TTable)),
                typeof(TTable).GetProperties().Select(
                    p =>
                    {
                        var getElementExpr = Expression.Call(elementParameter, getElement, Expression.Convert(Expression.Constant(p.Name), typeof(XName)));
                        return Expression.Bind(p, GetParseExpression(p.PropertyType, getElementExpr));
                    }
                )
            ),
            elementParameter
        ).Compile();
    }

    private static Expression GetParseExpression(Type type, Expression arg)
    {
        if (type == typeof(YNIndicator))
            return Expression.Call(typeof(XmlDataSetMan).GetMethod(nameof(ParseYNIndicator), BindingFlags.Static | BindingFlags.NonPublic)!, arg);
        else if (type == typeof(YNIndicator?))
            return Expression.Call(typeof(XmlDataSetMan).GetMethod(nameof(ParseNullableYNIndicator), BindingFlags.Static | BindingFlags.NonPublic)!, arg);
        else if (type == typeof(byte[]))
            return Expression.Call(typeof(XmlDataSetMan).GetMethod(nameof(ParseByteArray), BindingFlags.Static | BindingFlags.NonPublic)!, arg);
        else if (type == typeof(DateTime))
            return Expression.Call(typeof(XmlDataSetMan).GetMethod(nameof(ParseDateTime), BindingFlags.Static | BindingFlags.NonPublic)!, arg);
        else if (type == typeof(DateTime?))
            return Expression.Call(typeof(XmlDataSetMan).GetMethod(nameof(ParseNullableDateTime), BindingFlags.Static | BindingFlags.NonPublic)!, arg);
        else
            return Expression.Convert(arg, type);
    }

    /// <summary>
    /// Only the five listed spellings count as yes; anything else, including a missing element, is
    /// no.
    /// </summary>
    private static YNIndicator ParseYNIndicator(XElement e)
    {
        var str = (string?)e;
        return str is "Y" or "y" or "true" or "TRUE" or "True";
    }
    /// <summary>
    /// Unlike ParseYNIndicator, unrecognised text and missing elements give null, so "yes" is null
    /// here but false in the non-nullable parser.
    /// </summary>
    private static YNIndicator? ParseNullableYNIndicator(XElement e) => (string?)e switch
    {
        "Y" or "y" => true,
        "N" or "n" => false,
        "true" or "TRUE" or "True" => true,
        "false" or "FALSE" or "False" => false,
        _ => null
    };
    /// <summary>
    /// Converts to UTC, so 10:00 with offset +02:00 becomes 08:00 UTC; a missing element passes
    /// null to Parse, which throws.
    /// </summary>
    private static DateTime ParseDateTime(XElement e) => DateTimeOffset.Parse((string)e).UtcDateTime;
    private static DateTime? ParseNullableDateTime(XElement e) => DateTimeOffset.TryParse((string?)e, out var x) ? x.UtcDateTime : null;
    /// <summary>
    /// Tells a missing element (null) apart from an empty one (empty array); any other text must be
    /// valid Base64.
    /// </summary>
    private static byte[]? ParseByteArray(XElement e)
    {
        var str = (string?)e;
        return str switch
        {
            null => null,
            "" => [],
            _ => Convert.FromBase64String(str)
        };
    }
}
