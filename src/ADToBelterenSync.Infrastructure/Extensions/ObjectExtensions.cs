/*
 * Serializes any object as a UTF-8 JSON request body using default System.Text.Json options.
 */
using System.Text;
using System.Text.Json;

namespace ADToBelterenSync.Infrastructure.Extensions;

public static class ObjectExtensions
{
    public static StringContent ToHttpContent(this object o)
    {
        return new StringContent(JsonSerializer.Serialize(o), Encoding.UTF8, "application/json");
    }
}
