using UnityEngine;

public class MSDKMessage : MonoBehaviour
{
    void Awake()
    {
        // The SDK callback manager is created in Awake, before Start registers the callback
        // implementation.
        XGSDKCallbackWrapper.CreateSDKManager();
        Debug.Log("MSDKMessage Init !!!");
    }
	
    void Start()
    {
        XGSDK2.instance.setCallback(new XGSDKCallbackImpl());
    }
}
