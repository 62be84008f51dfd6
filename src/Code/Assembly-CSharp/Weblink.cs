/*
 * Opens the serialized link string as a URL via Application.OpenURL.
 */
using UnityEngine;

public class Weblink : MonoBehaviour
{
    public string link = "";
    
    public void OpenLink()
    {
        Application.OpenURL(link);
    }
}
