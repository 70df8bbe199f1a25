/*
 * Stores music-part flags for one app and a parent app, which LoadParentApp hands to the scene's
 * ComputerAppManager.
 */
using UnityEngine;

public class AppData : MonoBehaviour
{
    public AppData parentApp;
    public bool musicPad;
    public bool musicBass;
    public bool musicDrone;
    public bool musicKey;
    public bool musicCave;

    public void LoadParentApp()
    {
        FindAnyObjectByType<ComputerAppManager>().LoadApp(parentApp);
    }
}
