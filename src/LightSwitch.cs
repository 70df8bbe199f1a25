/*
 * Plays a switch sound, starts loading the credits scene, then saves progress.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LightSwitch : MonoBehaviour
{

    public void SwitchLightSwitch()
    {
       
        AudioManager.Singleton.Play("LightSwitch", Vector3.zero, 1, 1);
        SceneManager.LoadScene("CreditScene");
        SaveManager.SaveNow();

    }

}
