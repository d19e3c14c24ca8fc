using System.Reactive;

namespace Fenlario.NET.Sdk.ToolsAndHelpers;

/// <summary>
/// For internal use in this solution - should not be necessary for external clients
/// </summary>
public interface IDisconnectable
{
    /// <summary>
    /// Emits when the object is removed or its connection is lost.
    /// </summary>
    public IObservable<Unit> OnDisconnect { get; }
    /// <summary>
    /// Compares identity across disconnectable objects.
    /// </summary>
    public bool IsEqual(IDisconnectable obj);
}
