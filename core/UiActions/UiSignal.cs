namespace Telsavex.Core.UiActions
{
    /// <summary>What a view model tells its view to show.</summary>
    public sealed record UiSignal<TEvent, TPayload>(TEvent Event);

    public enum ServiceEvents
    {
    }
}
