/*
 * Chooses the gameplay balance from three sources in turn: a freshly downloaded update, the copy
 * saved from an earlier download, then the built-in resource. Every candidate goes through
 * ParseAndValidateBalance (JSON parse, metadata, signature check, data deserialization), and
 * downloaded ones must also pass IsBalanceApplicable. An accepted download is written to disk for
 * later offline use, while a saved copy that fails is deleted together with the stored content
 * info. The chosen balance is published through BalanceInstance; the static Immediate and
 * LoadBalance paths run the same parsing synchronously without touching it.
 */
using System;
using System.Collections;
using System.IO;
using FullSerializer;
using UnityEngine;
using ThreadNinja;

public class BalanceLoader : SingletonComponent<BalanceLoader>
{
    class Log : LogModule<LogModuleConfigs.Application> { }

    // [downloaded balance: d-xmlv{VersionOfContentUpdateXml}]
    // or [build in balance: bi]
    const string kBalanceSourceBuiltIn = "bi";
    const string kBalanceSourceDownloaded = "d-xmlv{0}";

    /// <summary>
    /// Stays null until a balance passes validation. It keeps its value between
    /// UpdateAndLoadBalance calls and is the current balance that IsBalanceApplicable compares
    /// timestamps against; ClearDownloadedContent resets it.
    /// </summary>
    public BalanceInstance BalanceInstance { get; private set; }
    /// <summary>
    /// Created in AwakeSingleton; every update check and every stored content record goes through
    /// it.
    /// </summary>
    F2PContentInfoLoader f2pContentInfoLoader;

    protected override void AwakeSingleton()
    {
        // Setting up base balance dowload url to be shown in reporter
        SingletonComponent<ReporterUI>.Instance.AdditionalInfo["UpdateServerUrl"] = RuntimeSettings.Instance.UpdateServerUrl;

        // Balance checks are sent under the app identifier with a suffix, together with the app
        // version and a fixed language.
        var sendIdentifier = GameApplication.AppIdentifier + "_balance";
        f2pContentInfoLoader = gameObject.AddComponent<F2PContentInfoLoader>();
        f2pContentInfoLoader.Initialize(RuntimeSettings.Instance.UpdateServerUrl, sendIdentifier, GameApplication.Version, "en");
    }

    /// <summary>
    /// Removes the saved file and the current content info and forgets the loaded balance, so the
    /// next load has no timestamp to compare against.
    /// </summary>
    public void ClearDownloadedContent()
    {
        Log.i("Clearing downloaded balance");
        DeleteDownloadedBalance();
        BalanceInstance = null;
    }

    /// <summary>
    /// Each fallback runs only while BalanceInstance is still null. Because it is not reset here, a
    /// repeat call with no new update keeps the balance already loaded and skips both fallbacks.
    /// </summary>
    public IEnumerator UpdateAndLoadBalance()
    {
        float timeStart = Time.realtimeSinceStartup;
        Statistics.System.BalanceLoadStart();

        Log.i("Checking balance update and loadind newest balance");
        yield return StartCoroutine(CheckAndLoadNewestBalance());
        Log.i("Newest balance: {0}", BalanceInstance == null ? "not loaded" : BalanceInstance.Description);

        if (BalanceInstance == null)
        {
            // Loading downloaded balance.
            Log.i("Trying to load previously downloaded balance");
            yield return StartCoroutine(TryLoadPreviouslyDownloadedBalance());
            Log.i("Previously downloaded balance, {0}", BalanceInstance == null ? "not loaded" : BalanceInstance.Description);

            if (BalanceInstance == null)
            {
                // Falling back to build in balance
                Log.i("Loading built in balance");
                yield return StartCoroutine(LoadBuiltInBalance());
                // Non-null here, because LoadBuiltInBalance throws instead of leaving it unset.
                Log.i("Built in balance loaded: {0}", BalanceInstance.Description);
            }
        }

        // Elapsed seconds are truncated; for example, 2.7 s is reported as 2.
        Statistics.System.BalanceLoadFinish((long)(Time.realtimeSinceStartup - timeStart));
    }

    /// <summary>
    /// Forces a content check. A missing item, a download error, a validation failure or a
    /// rejection ends the routine without changing BalanceInstance.
    /// </summary>
    IEnumerator CheckAndLoadNewestBalance()
    {
        f2pContentInfoLoader.CheckForNewContentInfo(true);
        yield return StartCoroutine(f2pContentInfoLoader.WaitForCheckForNewContentInfo);

        if (!f2pContentInfoLoader.IsNewContentInfoAvailable)
        {
            yield break;
        }

        var newBalanceContent = (ContentUpdateXml)f2pContentInfoLoader.NewContentInfo;
        // Only the first file of the item named Balance is used.
        var balanceJsonItemFile = newBalanceContent.GetFirstFileFromItem("Balance");

        if (balanceJsonItemFile == null)
        {
            Log.e("Item '{0}' empty or not found", "Balance");
            yield break;
        }

        WWW balanceJsonRequest = new WWW(balanceJsonItemFile.url);
        yield return StartCoroutine(balanceJsonRequest.Wait());

        if (!string.IsNullOrEmpty(balanceJsonRequest.error))
        {
            Log.w("balanceJsonRequest failed: " + balanceJsonRequest.error);
            yield break;
        }

        var refBalanceInstance = new Ref<BalanceInstance>();
        yield return StartCoroutine(ParseAndValidateBalance(balanceJsonRequest.text, refBalanceInstance));

        if (refBalanceInstance.value == null)
        {
            yield break;
        }

        var balanceInstance = refBalanceInstance.value;

        // Checked against the new content's userData and, for timestamps, against the balance
        // loaded so far.
        var balanceApplicable = IsBalanceApplicable(balanceInstance.metadata, newBalanceContent.userData);
        if (balanceApplicable)
        {
            //Stores balance data to disk so next time it could be loaded without internet connection
            SaveDownloadedBalance(balanceJsonRequest.text);

            balanceInstance.source = string.Format(kBalanceSourceDownloaded, newBalanceContent.version);
            BalanceInstance = balanceInstance;
        }

        // Reached only after a successful download and validation; it runs whether or not the
        // balance was accepted and passes that decision along.
        f2pContentInfoLoader.ApplyNewContentInfo(newBalanceContent, balanceApplicable);
    }

    /// <summary>
    /// Last fallback: a missing resource or failed validation throws, so UpdateAndLoadBalance never
    /// finishes normally without a balance. No applicability check runs here, so version and
    /// timestamp are not compared.
    /// </summary>
    IEnumerator LoadBuiltInBalance()
    {
        var balanceAsset = Resources.Load<TextAsset>("Balance/balance");
        if (balanceAsset == null)
        {
            throw new System.Exception("BuiltIn balance not found");
        }
        var balanceJson = balanceAsset.text;

        var refBalanceInstance = new Ref<BalanceInstance>();
        yield return StartCoroutine(ParseAndValidateBalance(balanceJson, refBalanceInstance));
        
        if (refBalanceInstance.value == null)
        {
            throw new System.Exception("Failed to load BuiltIn balance");
        }

        var balanceInstance = refBalanceInstance.value;
        balanceInstance.source = kBalanceSourceBuiltIn;
        BalanceInstance = balanceInstance;
    }

    /// <summary>
    /// Loads previously downloaded balance from disk.
    /// 
    /// Note: Corrupted/invalid balance and balance that is not applicable will be deleted.
    /// </summary>
    IEnumerator TryLoadPreviouslyDownloadedBalance()
    {
        var balancePath = GetDownloadedBalancePath();

        if (!File.Exists(balancePath))
        {
            yield break;
        }

        var balanceJson = File.ReadAllText(balancePath);
        var refBalanceInstance = new Ref<BalanceInstance>();
        yield return StartCoroutine(ParseAndValidateBalance(balanceJson, refBalanceInstance));

        if (refBalanceInstance.value == null)
        {
            Log.w("Failed to parse and validate downloaded balance, deleting it.");
            DeleteDownloadedBalance();
            yield break;
        }

        var balanceInstance = refBalanceInstance.value;

        // Taken from the stored content info. When none is stored, the empty string cannot contain
        // ignore_timestamp, so the timestamp rule applies.
        var balanceDownloadedContentUserData =
            f2pContentInfoLoader.IsCurrentContentInfoAvailable ? f2pContentInfoLoader.CurrentContentInfo.userData : string.Empty;

        if (!IsBalanceApplicable(balanceInstance.metadata, balanceDownloadedContentUserData))
        {
            Log.w("Downloaded balance is not applicable, deleting it.");
            DeleteDownloadedBalance();
            yield break;
        }

        // Labels the source with the stored content version, or with a fixed text when none is
        // stored.
        balanceInstance.source = string.Format(kBalanceSourceDownloaded
            , f2pContentInfoLoader.IsCurrentContentInfoAvailable ? f2pContentInfoLoader.CurrentContentInfo.version : "unknown_content_version");

        BalanceInstance = balanceInstance;
    }

    /// <summary>
    /// Failures are only logged: the balance is still used for this session but will not be found
    /// on disk later.
    /// </summary>
    void SaveDownloadedBalance(string balanceJson)
    {
        string path = GetDownloadedBalancePath();
        string directory = Path.GetDirectoryName(path);
        try
        {
            Directory.CreateDirectory(directory);
            File.WriteAllText(path, balanceJson);
        }
        catch (Exception e)
        {
            Log.e("Failed to save downloaded balance to: {0}, exception: {1}", path, e);
        }
    }

    /// <summary>
    /// The content info is cleared even when the file could not be deleted.
    /// </summary>
    void DeleteDownloadedBalance()
    {
        var path = GetDownloadedBalancePath();
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception e)
        {
            Log.e("Failed to delete downloaded balance from: {0}, exception: {1}", path, e);
        }

        f2pContentInfoLoader.ClearCurrentContentInfo();
    }

    string GetDownloadedBalancePath()
    {
        return Paths.privateDataPath + "/Balance/balance.json";
    }

    /// <summary>
    /// Coroutines cannot return values, so the result comes back through the Ref. It is reset to
    /// null first, so any failure, including an exception in the task, leaves it null and is only
    /// logged.
    /// </summary>
    IEnumerator ParseAndValidateBalance(string balanceJson, Ref<BalanceInstance> balanceInstance)
    {
        balanceInstance.value = null;

        TaskTheaded task;
        yield return this.StartCoroutineAsync(ParseAndValidateBalanceAsync(balanceJson, balanceInstance), out task);

        if (task.State == TaskState.Error)
        {
            Log.e("Failed to parse and validate balance: {0}", task.Exception);
        }
    }

    /// <summary>
    /// Drains the same enumerator on the calling thread with MoveNext, so the JumpToUnity yields
    /// are simply skipped values; exceptions are caught and turned into a null result.
    /// </summary>
    static void ParseAndValidateBalanceImmediate(string balanceJson, out BalanceInstance balanceInstance)
    {
        var refBalanceInstance = new Ref<BalanceInstance>();
        try
        {
            var parsing = ParseAndValidateBalanceAsync(balanceJson, refBalanceInstance);
            while (parsing.MoveNext()) { }
            balanceInstance = refBalanceInstance.value;
        }
        catch (Exception e)
        {
            Log.e("Failed to parse and validate balance: {0}", e);
            balanceInstance = null;
        }
    }

    /// <summary>
    /// The stages run in order: parse the JSON, read the metadata, check the signature over the
    /// Data section, then deserialize Data. Each failure logs and stops with the Ref untouched.
    /// When driven by StartCoroutineAsync, each Ninja.JumpToUnity yield continues the following
    /// steps on Unity's main thread.
    /// </summary>
    static IEnumerator ParseAndValidateBalanceAsync(string balanceJson, Ref<BalanceInstance> balanceInstance)
    {
        yield return Ninja.JumpToUnity;

        Log.i("Parsing balance");
        fsData balanceFsData;
        fsResult result = fsJsonParserOptimized.Parse(balanceJson, out balanceFsData);

        yield return Ninja.JumpToUnity;

        if (result.Failed)
        {
            Log.e("Failed to parse balance: " + result.FormattedMessages);
            yield break;
        }

        var serializer = new fsSerializer();
        // A new converter per parse keeps the refs of different balances apart.
        var assetRefDeserializer = new BalanceAssetRefDeserializer();
        serializer.AddConverter(assetRefDeserializer);
        serializer.AddProcessor(new BalanceObjectNameSetter());

        Log.i("Deserializing balance metadata");
        var balance = new BalanceInstance();
        // Metadata comes first because the signature check needs its signature and DataToSign.
        result = serializer.TryDeserialize(balanceFsData.AsDictionary["Metadata"], ref balance.metadata);
        if (result.Failed)
        {
            Log.e("Failed to deserialize balance metadata: " + result.FormattedMessages);
            yield break;
        }

        if (balance.metadata == null || !balance.metadata.IsValid)
        {
            Log.e("Balance metadata null or invalid");
            yield break;
        }

        Log.i("Printing balance to binary to check signature");
        // The signed bytes are the binary form of Data followed by DataToSign, written through a
        // BinaryWriter, so a change to either part fails the check. Data is deserialized only
        // after the check passes.
        MemoryStream ms = fsDataBinaryWriter.GenerateBinary(balanceFsData.AsDictionary["Data"]);
        new BinaryWriter(ms).Write(balance.metadata.DataToSign);
        var bytesToCheck = ms.ToArray();
        ms.Dispose();

        yield return Ninja.JumpToUnity;
        Log.i("Checking balance signature");
        var signatureValid = Crypto.VerifyDsaSignature(publicBalanceDsaCspBlob, bytesToCheck, balance.metadata.signature);
        if (!signatureValid)
        {
            Log.e("Balance signature invalid");
            yield break;
        }

        Log.i("Deserializing balance data");
        result = serializer.TryDeserialize(balanceFsData.AsDictionary["Data"], ref balance.data);
        yield return Ninja.JumpToUnity;

        if (result.Failed)
        {
            Log.e("Failed to deserialize balance data: {0}", result.FormattedMessages);
            yield break;
        }

        // Taken after Data is read, since the converter records refs during that pass.
        balance.allAssetRefs = assetRefDeserializer.GetAllAssetRefs();
        // Set last, so a non-null value always means every stage passed.
        balanceInstance.value = balance;

        Log.i("Parsing and validating balance complete");
    }

    /// <summary>
    /// Rejects invalid metadata or a forVersion different from the app version. Unless userData
    /// contains ignore_timestamp, it also rejects a timestamp older than the current balance's. An
    /// equal timestamp passes, and with no current balance any timestamp passes.
    /// </summary>
    bool IsBalanceApplicable(BalanceMetadata balanceMetadata, string contentUserData)
    {
        if (balanceMetadata == null || !balanceMetadata.IsValid)
        {
            Log.e("Balance metadata null or invalid.");
            return false;
        }

        var appVersion = GameApplication.Version;
        if (balanceMetadata.forVersion != appVersion)
        {
            Log.w("Can't use balance - app version mismatch. App version: {0}. Balance for version: {1}", appVersion, balanceMetadata.forVersion);
            return false;
        }

        var ignoreTimestamp = contentUserData.Contains("ignore_timestamp");
        if (ignoreTimestamp)
        {
            Log.i("Ignoring balance timestamp check");
        }
        else if (BalanceInstance != null && balanceMetadata.timestamp < BalanceInstance.metadata.timestamp)
        {
            Log.w("Can't use balance - timestamp restriction. Current balance timestamp: {0}. New balance timestamp: {1}"
                , BalanceInstance.metadata.timestamp, balanceMetadata.timestamp);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Synchronous built-in load that returns the instance without setting its source or
    /// BalanceInstance; it throws on a missing resource or failed validation.
    /// </summary>
    public static BalanceInstance LoadBuiltInBalanceImmediate()
    {
        var balanceAsset = Resources.Load<TextAsset>("Balance/balance");
        if (balanceAsset == null)
        {
            throw new System.Exception("BuiltIn balance not found");
        }

        BalanceInstance balanceInstance;
        ParseAndValidateBalanceImmediate(balanceAsset.text, out balanceInstance);

        if (balanceInstance == null)
        {
            throw new System.Exception("Failed to load BuiltIn balance");
        }

        return balanceInstance;
    }

    /// <summary>
    /// Loads any balance file synchronously and labels source with the full path; no applicability
    /// check runs.
    /// </summary>
    public static bool LoadBalance(FileInfo file, out BalanceInstance balance)
    {
        ParseAndValidateBalanceImmediate(File.ReadAllText(file.FullName), out balance);

        if (balance == null)
        {
            Log.e("Failed to load balance from file: {0}", file.FullName);
            return false;
        }

        balance.source = file.FullName;
        return true;
    }

    /// <summary>
    /// DSA public key blob that every balance signature is checked against, including the built-in
    /// copy's.
    /// </summary>
    readonly static byte[] publicBalanceDsaCspBlob = new byte[]
    {
        0x00 // PUBLIC_BALANCE_DSA_KEY_BLOB_PLACEHOLDER
    };
}
