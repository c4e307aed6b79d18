/*
 * Selects which bodies are logged for an API key. Both (3) equals Request (1) combined bitwise
 * with Response (2).
 */
namespace Privobex.AlreFen.ApiKeys;

public enum ApiKeyBodyLogging
{
    None = 0,
    Request = 1,
    Response = 2,
    Both = 3
}
