using System.Net.Http.Json;
using System.Text.Json;

namespace ADToBelterenSync.Infrastructure.Extensions;

public static class HttpResponseMessageExtensions
{
    /// <summary>
    /// Case-insensitive matching lets camelCase JSON bind to PascalCase properties.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    public static async Task<List<T>> ToResult<T>(this HttpResponseMessage response)
    {
        return await response.ToContent<List<T>>();
    }

    public static async Task<T> ToContent<T>(this HttpResponseMessage response)
    {
        // A JSON null body still yields null despite the !.
        return (await response.Content.ReadFromJsonAsync<T>(Options))!;
    }
}
