/*
 * Turns a registry error body such as {"errors":[{"code":...,"message":...}]} into one
 * DockerException, or an AggregateException when there are several errors. If the body is not
 * valid JSON, the method returns and the caller carries on.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Privobex.AlreFen.Feeds.Docker
{
    partial class DockerException
    {
        internal static void TryThrow(Exception innerException, int statusCode, string body)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<DockerExceptionJson>(body);
                // An empty list returns normally; a missing "errors" field raises a
                // NullReferenceException, which the last catch turns into rethrowing
                // innerException.
                if (obj.Errors.Length == 0) return;

                var ex = obj.Errors.Select(e => new DockerException(statusCode, e.Code, e.Message, innerException));
                if (obj.Errors.Length == 1)
                    throw ex.First();
                else
                    throw new AggregateException(ex);
            }
            catch (JsonException)
            {
            }
            catch (Exception caught) when (!(caught is DockerException) && !(caught is AggregateException))
            {
                // Any non-JSON failure is replaced by the caller's original exception.
                throw innerException;
            }
        }

        private sealed class DockerExceptionJson
        {
            [JsonProperty("errors")]
            public ErrorJson[] Errors { get; set; }
        }
        private sealed class ErrorJson
        {
            [JsonProperty("code")]
            public string Code { get; set; }
            [JsonProperty("detail")]
            public object Detail { get; set; }
            [JsonProperty("message")]
            public string Message { get; set; }
        }
    }
}
