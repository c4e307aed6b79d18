/*
 * Classifies an API key as System, Feed, Personal or Other, numbered 0 to 3.
 */
namespace Privobex.AlreFen.ApiKeys;

public enum ApiKeyType
{
    System = 0,
    Feed = 1,
    Personal = 2,
    Other = 3
}
