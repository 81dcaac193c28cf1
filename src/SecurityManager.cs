using UnityEngine;
using UnityEngine.SocialPlatforms;
using OneSignalPush.MiniJSON;
public class SecurityManager : MonoBehaviour
{
    public GameObject scriptsGameObject; //Game object containing all scripts
    public string appIdentifier;
    static OneSignal.NotificationOpened details;
    
    void Start()
    {
        if (appIdentifier != Application.identifier)
        {
            Destroy(scriptsGameObject); //cleans up all previous created objects
            #if UNITY_EDITOR
                UnityEditor.EditorApplication.isPlaying = false;
            #else
                Application.Quit();
            #endif
        }
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID").HandleNotificationOpened(HandleNotificationOpened).EndInit();
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
    }
    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
    }
}
