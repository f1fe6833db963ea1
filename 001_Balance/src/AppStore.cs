/// <summary>
/// Identifies the app store a build targets: a generic one or Google Play.
/// </summary>
public enum AppStore
{
    Generic,
    GooglePlay
}
