/*
 * Attaches one string tag to the assembly, read back through GetTag; usage allows it only once and
 * only on assemblies.
 */
using System;

[assembly: CallControlSupport.IAppPaths("device-connector")]

namespace CallControlSupport;

[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
internal sealed class IAppPaths : Attribute
{
    private readonly string tag;

    public string GetTag() => tag;

    public IAppPaths(string tag) => this.tag = tag;
}
