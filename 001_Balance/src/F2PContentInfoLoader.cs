/*
 * Keeps two content descriptions: a current one saved as JSON in PlayerPrefs, and a pending new
 * one fetched from the server. Initialize builds the two server URLs and restores the saved
 * current one. CheckForNewContentInfo starts a coroutine that fetches the full content XML on the
 * first run. On later runs it first fetches the small max-version file and downloads the full XML
 * only when that version differs. ApplyNewContentInfo moves the pending one into current and can
 * persist it. A shared in-progress flag stops a second check from overlapping and blocks clearing
 * during a check.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using FullSerializer;

public class F2PContentInfoLoader : MonoBehaviour
{
	private class Log : LogModule<LogModuleConfigs.Application> {};

	/// <summary>
	/// Once set, later Initialize calls are ignored, even ones with different arguments.
	/// </summary>
	private bool initializeCalled = false;

	private string url;
	private string product;
	private string locale;
	private string version;

	private string maxContentVersionUrl;
	private string contentUpdateXmlUrl;

	private ContentUpdateXml currentContentInfo = null;
	private ContentUpdateXml newContentInfo = null;

	private bool checkForNewContentInfoInProgress = false;

	public void Initialize(string url, string product, string version, string locale = "en")
	{
		if (initializeCalled) return;
		initializeCalled = true;

		this.url = url;
		this.product = product;
		this.locale = locale;
		this.version = version;

		// No separator is added, so url must end with one: url "U/", product "P", locale "en",
		// version "1" gives "U/XML/MaxContentVersion_P_en_1.xml".
		maxContentVersionUrl = string.Format("{0}XML/MaxContentVersion_{1}_{2}_{3}.xml", url, product, locale, version);
		contentUpdateXmlUrl = string.Format("{0}XML/ContentUpdate_{1}_{2}_{3}.xml", url, product, locale, version);

		LoadContentInfoFromPlayer();
	}

	/// <summary>
	/// Passing true lets a caller look for a version beyond one already pending instead of
	/// returning early.
	/// </summary>
	public void CheckForNewContentInfo(bool ignoreAvailableNewContentInfo = false)
	{
		if (!initializeCalled) {
			Log.w("Not initialized. {0}", this); return;
		}

		// Each of these early returns is silent, so callers cannot tell a skipped check from a
		// check that found nothing.
		if (checkForNewContentInfoInProgress) return;
		if (IsNewContentInfoAvailable && !ignoreAvailableNewContentInfo) return;
		if (!InternetChecker.IsOnline) return;

		StartCoroutine(CheckForNewContentInfoRoutine());
	}

	/// <summary>
	/// Yield this from a coroutine to wait for a running check; if none is running it ends at once.
	/// </summary>
	public IEnumerator WaitForCheckForNewContentInfo
	{
		get {
			while(checkForNewContentInfoInProgress)
				yield return null;
		}
	}

	public bool IsNewContentInfoAvailable
	{
		get { return (newContentInfo != null); }
	}

	public ContentUpdateXml NewContentInfo
	{
		get {
			if (!IsNewContentInfoAvailable) Log.e("New ContentInfo is not available. {0}", this);
			return newContentInfo;
		}
	}

	public bool IsCurrentContentInfoAvailable
	{
		get { return (currentContentInfo != null); }
	}

	public ContentUpdateXml CurrentContentInfo
	{
		get {
			if (!IsCurrentContentInfoAvailable) Log.e("Current ContentInfo is not available. {0}", this);
			return currentContentInfo;
		}
	}

	/// <summary>
	/// With persistent false the change lives only in memory, and the next
	/// LoadContentInfoFromPlayer restores the previously saved copy.
	/// </summary>
	public void ApplyNewContentInfo(ContentUpdateXml newContentInfoToApply, bool persistent = true)
	{
		if (!IsNewContentInfoAvailable) {
			Log.e("Can't apply new ContentInfo. Not available. {0}", this); return;
		}

		// This compares references, not versions, so only the exact instance last stored in
		// newContentInfo can be applied.
		if (newContentInfoToApply != newContentInfo) {
			// this can happen during check for new ContentInfo routine. scenario: async loading started, while another in queue by generation timeout
			Log.i("Skip applying new ContentInfo, because this is not the newest version instance. Applying: {0}. Newest: {1}. {2}",
				newContentInfoToApply.version, newContentInfo.version, this);
			return;
		}

		if (persistent) SaveContentInfoToPlayer(newContentInfoToApply);

		currentContentInfo = newContentInfoToApply;
		newContentInfo = null;
	}

	public void ClearCurrentContentInfo()
	{
		// Clearing during a check is silently ignored, because the routine branches on
		// currentContentInfo being null.
		if (checkForNewContentInfoInProgress) return;

		currentContentInfo = null;
		PlayerPrefs.DeleteKey(GetCurrentContentInfoPlayerPrefsKey());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Every exit path resets the in-progress flag; a new early exit must do the same or all later
	/// checks stay blocked.
	/// </summary>
	IEnumerator CheckForNewContentInfoRoutine()
	{
		checkForNewContentInfoInProgress = true;

		// First run: with nothing to compare against, the downloaded XML becomes the pending
		// version without a max-version check.
		if (currentContentInfo == null && newContentInfo == null) {

			WWW wwwInitialContentUpdateXml = new WWW(contentUpdateXmlUrl);
			yield return StartCoroutine(wwwInitialContentUpdateXml.Wait());

			if (!String.IsNullOrEmpty(wwwInitialContentUpdateXml.error)) {
				Log.w("Failed to download initial ContentUpdateXml: {0}, url: {1}. {2}", wwwInitialContentUpdateXml.error, contentUpdateXmlUrl, this);
				checkForNewContentInfoInProgress = false;
				yield break;
			}

			ContentUpdateXml tmpContentInfo = new ContentUpdateXml(wwwInitialContentUpdateXml.text);
			if (!tmpContentInfo.isValid) {
				Log.e("Failed to parse initial ContentUpdateXml. {0}", this);
				checkForNewContentInfoInProgress = false;
				yield break;
			}

			newContentInfo = tmpContentInfo;
			Log.i("Initial ContentInfo loaded from server and marked as new ContentInfo. {0}", this);
			checkForNewContentInfoInProgress = false;

			yield break;
		}

		WWW wwwMaxContentVersion = new WWW(maxContentVersionUrl);
		yield return StartCoroutine(wwwMaxContentVersion.Wait());

		if (!String.IsNullOrEmpty(wwwMaxContentVersion.error)) {
			Log.w("Failed to download MaxContentVersionXml: {0}. {1}", wwwMaxContentVersion.error, this);
			checkForNewContentInfoInProgress = false;
			yield break;
		}

		MaxContentVersion maxContentVersionXml = new MaxContentVersion(wwwMaxContentVersion.text);
		if (!maxContentVersionXml.isValid) {
			Log.e("Failed to parse MaxContentVersionXml. {0}", this);
			checkForNewContentInfoInProgress = false;
			yield break;
		}

		// A pending version takes priority, so a server version equal to it ends the check as
		// "already available".
		ContentUpdateXml contentToCompareWith = (newContentInfo == null ? currentContentInfo : newContentInfo);
		if (contentToCompareWith == null) {
			Log.e("ASSERT: contentToCompareWith is null. Can't check for new ContentInfo. {0}", this);
			checkForNewContentInfoInProgress = false;
			yield break;
		}

		// Versions are compared as strings for equality only, so any difference, older or newer,
		// counts as new content.
		if (maxContentVersionXml.version == contentToCompareWith.version) {
			if (!IsNewContentInfoAvailable) {
				Log.i("No new version of ContentInfo. {0}", this);
			} else {
				Log.i("New version of ContentInfo already available. {0}", this);
			}

			checkForNewContentInfoInProgress = false;
			yield break;
		}

		WWW wwwContentUpdateXml = new WWW(contentUpdateXmlUrl);
		yield return StartCoroutine(wwwContentUpdateXml.Wait());

		if (!String.IsNullOrEmpty(wwwContentUpdateXml.error)) {
			Log.w("Failed to download new ContentUpdateXml: {0}. {1}", wwwContentUpdateXml.error, this);
			checkForNewContentInfoInProgress = false;
			yield break;
		}

		ContentUpdateXml tmpNewContentUpdateXml = new ContentUpdateXml(wwwContentUpdateXml.text);
		if (!tmpNewContentUpdateXml.isValid) {
			Log.e("Failed to parse new ContentUpdateXml. {0}", this);
			checkForNewContentInfoInProgress = false;
			yield break;
		}

		// This rejects the download when the two server files disagree, leaving any earlier
		// pending version in place.
		if (tmpNewContentUpdateXml.version != maxContentVersionXml.version) {
			Log.e("Version in new ContentUpdateXml is not as in MaxContentVersionXml: {0} != {1}. {2}",
				tmpNewContentUpdateXml.version,
				maxContentVersionXml.version,
				this);
			checkForNewContentInfoInProgress = false;
			yield break;
		}

		newContentInfo = tmpNewContentUpdateXml;
		Log.i("New version of ContentInfo available: {0} -> {1}. {2}", contentToCompareWith.version, newContentInfo.version, this);
		checkForNewContentInfoInProgress = false;
	}

	void LoadContentInfoFromPlayer()
	{
		string contentInfoJson = PlayerPrefs.GetString(GetCurrentContentInfoPlayerPrefsKey());
		// An empty string means nothing has been saved, so current stays null and the next check
		// follows the first-run path.
		if (contentInfoJson.IsEmpty()) return;

		ContentUpdateXml contentInfoXml;
		var result = fsJsonSerializer.TryDeserialize<ContentUpdateXml>(contentInfoJson, out contentInfoXml);

		// Data that fails to deserialize or parses as invalid is ignored, not deleted, so it is
		// read again on the next start.
		bool deserializationResult = result.Succeeded && (contentInfoXml != null) && contentInfoXml.isValid;
		if (!deserializationResult) return;

		currentContentInfo = contentInfoXml;
		Log.i("Current ContentInfo loaded from player. {0}", this);
	}

	void SaveContentInfoToPlayer(ContentUpdateXml content)
	{
		string contentInfoJson;
		var result = fsJsonSerializer.TrySerialize<ContentUpdateXml>(content, out contentInfoJson, false);
		if (result.Failed) {
			Log.e("Failed to serialize ContentInfo to json for saving to player: {0}. {1}", result.FormattedMessages, this);
			return;
		}
		PlayerPrefs.SetString(GetCurrentContentInfoPlayerPrefsKey(), contentInfoJson);
		PlayerPrefs.Save();

		Log.i("ContentInfo saved to player. {0}", this);
	}

	/// <summary>
	/// The key leaves out version, so one saved entry per url, product and locale is shared across
	/// app versions.
	/// </summary>
	string GetCurrentContentInfoPlayerPrefsKey()
	{
		return String.Format("f2pdm.contentupdatexml.{0}_{1}_{2}",
			url,
			product,
			locale
		);
	}

	public override string ToString()
	{
		return String.Format("F2PContentInfoLoader: {0}_{1}_{2}. CurVer: {3}. NewVer: {4}. Url: {5}",
			product,
			locale,
			version,
			currentContentInfo == null ? "-" : currentContentInfo.version,
			newContentInfo == null ? "-" : newContentInfo.version,
			url
		);
	}
}
