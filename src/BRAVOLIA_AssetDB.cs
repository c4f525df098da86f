/*
 * Loads the single asset named "AssetDB" from Resources as T the first time Api is read, then
 * reuses it.
 */
using UnityEngine;


public class BRAVOLIA_AssetDB<T> : ScriptableObject where T:ScriptableObject
{
    public static T _api;


    public static T Api
    {
        get 
        {
            if (_api == null)
            {
                _api = Resources.Load<T>("AssetDB");
            }
            return _api;
        }
    }
}
