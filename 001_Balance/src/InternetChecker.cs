/*
 * Tells whether the device has a network connection up.
 */
using System.Net.NetworkInformation;

public static class InternetChecker
{
    public static bool IsOnline
    {
        get { return NetworkInterface.GetIsNetworkAvailable(); }
    }
}
