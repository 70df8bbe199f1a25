/*
 * On JiggleRock, fires the Jiggle animation trigger and plays the stone sound.
 */
using UnityEngine;

public class StoneJiggle : MonoBehaviour
{
    public void JiggleRock()
    {
        GetComponent<Animator>().SetTrigger("Jiggle");
        AudioManager.Singleton.Play("PhoneJiggleStone");
    }
}
