/// <summary>
/// Bundles one loaded balance: its data, its metadata, a source label and the asset refs found
/// while deserializing. SourceWithVersion and Description are formatted on first read and then
/// cached, so source must be set before either is read; BalanceLoader sets it before publishing.
/// </summary>
public class BalanceInstance
{
    public BalanceData data;
    public BalanceMetadata metadata;
    public string source;
    public System.Collections.Generic.HashSet<Balance.AssetRef> allAssetRefs;

    public string Version {
        get {
            return metadata.Version;
        }
    }

    private string sourceWithVersion;
    public string SourceWithVersion {
        get {
            if (sourceWithVersion == null) {
                sourceWithVersion = string.Format("{0}-v{1}", source, Version);
            }
            return sourceWithVersion;
        }
    }

    private string description;
    public string Description {
        get {
            if (description == null) {
                description = string.Format("[source={0}, metadata={1}]", source, metadata);
            }
            return description;
        }
    }
}
