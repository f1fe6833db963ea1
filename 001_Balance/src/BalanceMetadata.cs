/*
 * The Metadata section of a balance file: the balance version, the app version it is for, its
 * creation time (Unix seconds) and the base64 DSA signature. The signature covers the Data section
 * followed by DataToSign, the bytes of the other three fields, so changing any of them also fails
 * the check.
 */
using System.Globalization;
using System.Text;

public class BalanceMetadata
{
    public string Version;
    public string forVersion;
    public long timestamp;
    public string signature;

    /// <summary>
    /// Every field must be set, and the timestamp must be positive.
    /// </summary>
    public bool IsValid
    {
        get
        {
            return !string.IsNullOrEmpty(Version) && !string.IsNullOrEmpty(forVersion)
                && timestamp > 0 && !string.IsNullOrEmpty(signature);
        }
    }

    /// <summary>
    /// UTF-8 bytes of "Version|forVersion|timestamp", e.g. "12|1.4.0|1500000000".
    /// </summary>
    public byte[] DataToSign
    {
        get
        {
            return Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}", Version, forVersion, timestamp));
        }
    }

    public override string ToString()
    {
        return string.Format("[Version={0}, forVersion={1}, timestamp={2}]", Version, forVersion, timestamp);
    }
}
