/*
 * A breakable stone that covers an object beneath it. Each HitBlock call plays a sound and a hit
 * animation and advances through the cracked sprites; once they run out, particles spawn and the
 * stone's sprite and collider switch off while the hidden object appears. Awake opens the stone at
 * once when the saved flag says it is already broken.
 */
using UnityEngine;

public class StoneBlocker : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Sprite[] crackedSprites;
    public GameObject objectUnderneath;
    public GameObject destroyParticles;
    int crackedState;
    private void Awake()
    {
        crackedState = 0;
        spriteRenderer.sprite = crackedSprites[0];
        
        //check if should be open already
        if (SaveManager.computerBreakoutStoneBroken)
        {
            SetState(true);
        }
        else
        {
            SetState(false);
        }


    }

    void SetState(bool open)
    {
        if(open)
        {
            spriteRenderer.enabled = false;
            GetComponent<BoxCollider2D>().enabled = false;
            objectUnderneath.SetActive(true);
        }
        else
        {
            GetComponent<BoxCollider2D>().enabled = true;
            objectUnderneath.SetActive(false);
            spriteRenderer.enabled = true;
        }
    }

    public void HitBlock()
    {
        crackedState++;
        AudioManager.Singleton.Play("PhoneJiggleStone");
        GetComponentInChildren<Animator>().SetTrigger("Hit"); 

        
        // With three cracked sprites, sprite 0 shows at start, hits one and two show sprites 1 and
        // 2, and the third hit reaches 3 and opens the block.
        if (crackedState >= crackedSprites.Length)
        {
            Instantiate(destroyParticles, this.transform).transform.position = this.transform.position;
            
            SetState(true);
        }
        else
        {
            spriteRenderer.sprite = crackedSprites[crackedState];
        }
    }

    
}
