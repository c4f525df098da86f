using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class T70L_FileIOLoader : T70L_Loader
{
    internal override string LoaderName
    {
        get
        {
            return ("FileIO");
        }
    }

    internal override IEnumerator Load()
    {
        var url = asset.assetId.StartsWith("file://") ? new Uri(asset.assetId).LocalPath : (asset.basePath + T70L_AssetUpdater.GetLocalName(asset.assetId));
        asset.url = url;
        asset.log.url = url;
        var typeT = asset.typeT;

        if (!File.Exists(url))
        {
            TriggerError(false, " File not found !\n" + url + "\n" + asset);
            yield break;
        }

        if (typeT == typeof(string))
        {
            // TriggerComplete sits inside the try, so an exception thrown while completing is also
            // reported as an error.
            try
            {
                TriggerComplete(File.ReadAllText(url));
            }
            catch (Exception e)
            {
                TriggerError(true, e.ToString());
            }
            yield break;
        }
        if (typeT == typeof(AudioClip))
        {
            var www = new WWW("file://" + url);
            yield return www;

            try
            {
                TriggerComplete(www.GetAudioClip());
            }
            catch (Exception e)
            {
                TriggerError(true, e.ToString());
            }
            yield break;
        }
        if (typeT == typeof(byte[]))
        {
            try
            {
                TriggerComplete(File.ReadAllBytes(url));
            }
            catch (Exception e)
            {
                TriggerError(true, e.ToString());
            }
            yield break;
        }
        if (typeT == typeof(Texture2D))
        {
            byte[] bytes = null;
            try
            {
                bytes = File.ReadAllBytes(url);
            }
            catch (Exception e)
            {
                TriggerError(true, e.ToString());
                yield break;
            }

            // The asset's tempTex is reused when there is one; otherwise a 4x4 placeholder is
            // made, and LoadImage resizes it to the image. DontSave keeps it out of scenes and
            // from being unloaded as unused.
            var tex = asset.tempTex;

            if (tex == null)
            {
                tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                tex.hideFlags = HideFlags.DontSave;
            }

            // Passing true makes the texture non-readable, which frees its CPU-side copy after
            // upload.
            tex.LoadImage(bytes, true);
            TriggerComplete(tex);
            yield break;
        }
        if (typeT == typeof(AssetBundle))
        {
            var ab = AssetBundle.LoadFromFile(url);
            if (ab != null)
            {
                TriggerComplete(ab);
                yield break;
            }
            TriggerError(true, "File <" + url + "> exist but is not an AssetBundle!\n" + asset);
            yield break;
        }

        TriggerError(true, "Unsupported load type <" + typeT + "> \n" + url + "\n" + asset);
    }
}
