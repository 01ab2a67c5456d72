/*
 * Uses reflection to find the HTTP client factory's registry of typed clients and removes one
 * client type's name mapping from it. Assemblies that fail to load fully contribute the types that
 * did load. If the registry type, its instance in the collection or the property is not found,
 * nothing changes; if more than one type has the registry's name, SingleOrDefault throws.
 */
using System.Reflection;

using Microsoft.Extensions.DependencyInjection;

namespace SingleTenancy.Authentication.ClientCredentials.DependencyInjection;

internal static class ServiceCollectionExtensions
{
    internal static IServiceCollection RemoveTypedHttpClient<T>(this IServiceCollection services)
    {
        var registryType = AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a =>
            {
                try
                {
                    return a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // Types that failed to load are null in this array, and OfType drops them.
                    return e.Types.OfType<Type>().ToArray();
                }
            })
            .SingleOrDefault(t => t.Name == "HttpClientMappingRegistry");

        var registryInstance = services.SingleOrDefault(s => s.ServiceType == registryType)?.ImplementationInstance;

        ((registryInstance?.GetType().GetProperty("TypedClientRegistrations")?.GetValue(registryInstance)) as IDictionary<Type, string>)?.Remove(typeof(T));
        return services;
    }
}
