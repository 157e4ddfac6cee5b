/// <summary>
/// Holds a fixed build identifier string as an internal constant.
/// </summary>
internal class VersionInfo
{
    internal const string Version = "20113.210";
}
