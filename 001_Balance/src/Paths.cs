/*
 * Gives Unity's persistent data and temporary cache folders, read once on first use and then
 * cached. Also reports free disk space through the Windows kernel32 call GetDiskFreeSpaceEx.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class Paths
{
    private static bool inited = false;

    //data path
    private static string privateDataPath_;
    public static string privateDataPath
    {
        get
        {
            Init();
            return privateDataPath_;
        }
    }

    //cache path
    private static string privateCachePath_;
    public static string privateCachePath
    {
        get
        {
            Init();
            return privateCachePath_;
        }
    }

    [return: MarshalAs(UnmanagedType.Bool)]
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
        out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

    public static long GetFreeSpace(string path)
    {
        // A null or empty path reports zero free bytes.
        if (string.IsNullOrEmpty(path))
        {
            return 0;
        }

        ulong _, totalBytes, freeBytes;
        GetDiskFreeSpaceEx(path, out _, out totalBytes, out freeBytes);
        // Returns the volume's total free bytes, not the quota-limited bytes available to the
        // caller; those go to the discarded first out value.
        return (long) freeBytes;
    }

    static void Init()
    {
        if (inited) 
            return;

        inited = true;

		privateDataPath_ = Application.persistentDataPath;
		privateCachePath_ = Application.temporaryCachePath;

    }
}
