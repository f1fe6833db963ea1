/*
 * Platforms the app and its content (asset bundles) are built for.
 */
public enum Platform
{
    Unknown,
    Standalone,
    Android
}
