/*
 * Acts as a switch the Gameboy player can trigger only while it is on. Contact plays sounds,
 * toggles every TogglingBlockTilemap in the scene and flips every ManualToggle, this one included,
 * so each switch's sprite and colour follow its new state.
 */
using UnityEngine;

public class ManualToggle : MonoBehaviour
{
    public bool on;
    public Sprite onSprite;
    public Sprite offSprite;
    public Color onColour;
    public Color offColour;

    private void Start()
    {
        UpdateVisual();
    }


    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<GameboyPlayer>() != null)
        {
            // Off switches ignore contact. Because all switches flip together, hitting an on
            // switch turns it off and turns any off switches on.
            if (!on) { return; }
            AudioManager.Singleton.Play("Gameboy_BlockSwitch");
            foreach (TogglingBlockTilemap t in FindObjectsByType<TogglingBlockTilemap>(FindObjectsSortMode.None))
            {
                t.TriggerToggle();
            }
            foreach (ManualToggle t in FindObjectsByType<ManualToggle>(FindObjectsSortMode.None))
            {
                t.ToggleState();
            }
            AudioManager.Singleton.Play("Gameboy_ToggleBlock");
        }
    }

    public void ToggleState()
    {
        on = !on;
        UpdateVisual();
    }

    public void UpdateVisual()
    {
        if (on) { GetComponent<SpriteRenderer>().sprite = onSprite; GetComponent<SpriteRenderer>().color = onColour; } else { GetComponent<SpriteRenderer>().sprite = offSprite; GetComponent<SpriteRenderer>().color = offColour; }
    }
}
