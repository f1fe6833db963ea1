/*
 * Balance asset whose two strings the release log writes out at startup.
 */
using Balance;

/// <summary>
/// The SVN and Git revisions.
/// </summary>
public class RevisionVersion : BalanceObject<RevisionVersion> {
    public string svnRevision;
    public string gitRevision;
}
