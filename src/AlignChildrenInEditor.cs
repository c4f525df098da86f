using UnityEngine;

#if UNITY_EDITOR
[ExecuteInEditMode()]
#endif
public class AlignChildrenInEditor : MonoBehaviour
{

}
