/*
 * Checks connectivity by sending one GET request to a fixed address from a coroutine, then
 * printing whether it ended without an error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class InternetManager :SingletonWithMono<InternetManager>
{
    public void CheckInternet()
    {
        StartCoroutine(CheckInternetConnection(action: (isConnected) =>
        {
            print($"internet status : {isConnected}");
        }));
    }

    IEnumerator CheckInternetConnection(System.Action<bool> action)
    {
        UnityWebRequest request = UnityWebRequest.Get("https://www.google.com/");
        yield return request.SendWebRequest();
        // UnityWebRequest sets error for network failures and for HTTP error codes alike, so
        // either one counts as offline.
        if (request.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
        request.Dispose();
    }
}
