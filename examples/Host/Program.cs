/*
 * Does the engine's part of the start and no more: sets the stand-in's paths and screen, creates what
 * the start scene holds, then steps frames until Application.Quit or the frame count given on the
 * command line (default 300), with the log printed as it goes.
 */
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int nFrames = args.Length > 0 ? int.Parse(args[0]) : 300;
        Screen.SetResolution(1280, 720, true);

        // The start scene: the inactive MainObj and the splash that hands over to it.
        GameObject mainObj = new GameObject("MainObj");
        mainObj.SetActive(false);
        mainObj.AddComponent<global::Main>();

        GameObject splash = new GameObject("Splash");
        GameObject texture = new GameObject("Texture");
        texture.transform.parent = splash.transform;
        Launcher launcher = splash.AddComponent<Launcher>();
        launcher.mTexture = texture.AddComponent<UITexture>();
        launcher.MainObj = mainObj;
        launcher.StartTime = 30;
        launcher.ShowTime = 60;
        launcher.EndTime = 30;

        bool bHandedOver = false;
        for (int i = 0; i < nFrames && !Host.QuitRequested; i++)
        {
            Host.Step();
            if (!bHandedOver && mainObj.activeSelf)
            {
                bHandedOver = true;
                Debug.Log("[Host] frame " + Time.frameCount + ": splash handed over to MainObj (splash destroyed: " + (splash == null) + ")");
            }
        }
        Debug.Log("[Host] stopped after " + Time.frameCount + " frames" + (Host.QuitRequested ? " (Application.Quit)" : ""));
        return 0;
    }
}
