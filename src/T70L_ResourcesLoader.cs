/*
 * Loads an asset through Resources.Load from the asset url without its last extension. For string
 * or byte[] it loads a TextAsset and returns that asset's text or bytes.
 */
using System.Collections;
using UnityEngine;

public class T70L_ResourcesLoader : T70L_Loader
{
    internal override string LoaderName
    {
        get
        {
            return ("Resources");
        }
    }

    internal override IEnumerator Load()
    {
        var path = asset.url;
        var type = asset.typeT;

        //for .../xxx.xx we get .../xxx, remove the ext to get path for resources!
        var index = path.LastIndexOf(".");

        if (index != -1)
        {
            path = path.Substring(0, index);
        }

        //for string and byte[], we actually load TextAsset!
        var loadType = type == typeof(string) || type == typeof(byte[]) ? typeof(TextAsset) : type;

        // Resources.Load gives null both when nothing is at the path and when the asset has
        // another type, hence the combined message.
        var obj = Resources.Load(path, loadType);

        if (obj == null)
        {
            var error = "Resource <" + path + "> does not exist or not of requested type <" + type + ">";
            TriggerError(true, error);
            yield break;
        }

        // Any other requested type is returned as loaded, since then loadType equals type.
        if (type == loadType)
        {
            TriggerComplete(obj);
            yield break;
        }

        if (obj is TextAsset)
        {
            var textAsset = obj as TextAsset;

            if (type == typeof(string))
            {
                TriggerComplete(textAsset.text);
                yield break;
            }
            else if (type == typeof(byte[]))
            {
                TriggerComplete(textAsset.bytes);
                yield break;
            }
        }

        Debug.LogWarning("Unsupported file type <" + obj + ">");
    }
}
