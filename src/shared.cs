/*
 * Helpers shared by every fix. ThrowIfMissing turns a null reflection lookup into a
 * MissingMemberException naming the member, which Plugin.Run then logs, so one failing fix never
 * stops the others.
 */
using System;

namespace LorraFen;

internal static class MemberExtensions
{
    /// <summary>
    /// Works on any reference type, returning the value unchanged when it is not null.
    /// </summary>
    public static T ThrowIfMissing<T>(this T member, string name) where T : class => member ?? throw new MissingMemberException(name);
}
