/*
 * Passes the T70L_Config set on this component to BRAVOLIA_Loader.Api during Awake.
 */
using UnityEngine;

public class BRAVOLIA_LConfig : MonoBehaviour
{
    public T70L_Config Config;
    void Awake()
    {
        BRAVOLIA_Loader.Api.SetConfig(Config,true);
    }
}
