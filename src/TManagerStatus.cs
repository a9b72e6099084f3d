/// <summary>
/// Lifecycle states numbered 0 to 3 in declaration order, so Uninitialized is the default value.
/// </summary>
public enum TManagerStatus
{
    Uninitialized,
    Started,
    Initializing,
    Shutdown,    
}
