// Stand-in for the Wwise Unity integration's AkBankManager: keeps which sound banks are loaded, with
// a use count per bank. LoadBankAsync answers true when the bank is already loaded; otherwise it
// loads it and reports through the callback (cookie = bank name) on a later frame, through
// AkCallbackManager. UnloadBank drops one use; a bank whose count reaches zero is removed by
// DoUnloadBanks.
using System;
using System.Collections.Generic;

public static class AkBankManager
{
    static readonly Dictionary<string, int> s_Loaded = new Dictionary<string, int>();
    static readonly List<string> s_ToUnload = new List<string>();

    internal static void ResetAll() { s_Loaded.Clear(); s_ToUnload.Clear(); }

    public static void LoadBank(string name)
    {
        int n;
        s_Loaded.TryGetValue(name, out n);
        s_Loaded[name] = n + 1;
        s_ToUnload.Remove(name);
    }

    public static bool LoadBankAsync(string name, AkCallbackManager.BankCallback callback)
    {
        if (IsLoaded(name))
        {
            LoadBank(name);
            return true;
        }
        AkCallbackManager.Enqueue(delegate
        {
            LoadBank(name);
            if (callback != null)
                callback(GetBankId(name), IntPtr.Zero, AKRESULT.AK_Success, 0, name);
        });
        return false;
    }

    public static void UnloadBank(string name)
    {
        int n;
        if (!s_Loaded.TryGetValue(name, out n))
            return;
        s_Loaded[name] = n - 1;
        if (n - 1 <= 0 && !s_ToUnload.Contains(name))
            s_ToUnload.Add(name);
    }

    public static void DoUnloadBanks()
    {
        foreach (string name in s_ToUnload)
        {
            int n;
            if (s_Loaded.TryGetValue(name, out n) && n <= 0)
                s_Loaded.Remove(name);
        }
        s_ToUnload.Clear();
    }

    public static bool IsLoaded(string name)
    {
        int n;
        return s_Loaded.TryGetValue(name, out n) && n > 0;
    }

    /// <summary>32-bit FNV-1 hash of the lower-case name, used as the bank id.</summary>
    public static uint GetBankId(string name)
    {
        uint h = 2166136261;
        foreach (char c in name.ToLowerInvariant())
        {
            h *= 16777619;
            h ^= (byte)c;
        }
        return h;
    }
}
