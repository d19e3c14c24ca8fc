/*
 * Two Log overloads with empty bodies; calling either has no effect.
 */
#nullable enable

namespace CallControlSupport;

internal class ActionHelpers
{
    public static void Log() {}

    public static void Log(object lo) {}
}
