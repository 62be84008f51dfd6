/*
 * Forwards upload progress to ShareUI only when it exceeds the last reported value, and drops
 * equal or lower reports.
 */
using UnityEngine;

using System;

public class SteamWorkshop : MonoBehaviour
{
}

public class SteamWorkshopProgress : IProgress<float>
{
    private float lastvalue;
    public void Report(float value)
    {

        if(lastvalue >= value)
        {
            return;
        }
        lastvalue = value;
        ShareUI.UpdateWorkshopUploadingProgress(value);
    }
}
