/*
 * Null-or-whitespace string checks; IsPresent negates IsMissing, so null, empty and blank all
 * count as missing.
 */
using System.Diagnostics;

namespace SingleTenancy.Authentication.ClientCredentials.Authorization;

internal static class InternalStringExtensions
{
    [DebuggerStepThrough]
    public static bool IsMissing(this string value) => string.IsNullOrWhiteSpace(value);

    [DebuggerStepThrough]
    public static bool IsPresent(this string value) => IsMissing(value) is false;
}
