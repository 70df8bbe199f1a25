/*
 * When pressed, plays two sounds and fires the animator's Press trigger.
 */
using UnityEngine;

public class Luke : MonoBehaviour
{

    public void PressLuke()
    {

        AudioManager.Singleton.Play("Luke", Vector3.zero, 1, 1);
        AudioManager.Singleton.Play("Plush", Vector3.zero, 1, 1);
        GetComponent<Animator>().SetTrigger("Press");

    }

}
