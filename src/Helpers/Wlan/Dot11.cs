namespace Jalrovik.CSharp.Common.Helpers.Wlan
{
    /// <summary>
    /// Authentication algorithms, numbered as DOT11_AUTH_ALGORITHM of the Windows Native Wifi API.
    /// </summary>
    public enum Dot11AuthAlgorithm : uint
    {
        Open = 1,
        SharedKey = 2,
        WPA = 3,
        WPAPSK = 4,
        RSNA = 6,
        RSNAPSK = 7
    }

    /// <summary>
    /// Cipher algorithms, numbered as DOT11_CIPHER_ALGORITHM of the Windows Native Wifi API.
    /// </summary>
    public enum Dot11CipherAlgorithm : uint
    {
        Dot11None = 0x00,
        Dot11TKIP = 0x02,
        Dot11CCMP = 0x04,
        Dot11WEP = 0x101
    }
}
