/*
 * A sprite button in the world that recolours its targets and raises inspector events. Hover sets
 * hover colours and a hovering flag; the next Update restores rest colours and clears the flag.
 * Hover must therefore be called each frame to keep the button hovered. While the button is
 * disabled, Update shows disabled colours and skips the held event.
 */
using UnityEngine;
using UnityEngine.Events;


[System.Serializable]
public class WorldUIButtonTarget
{
    public Color restColour;
    public Color hoverColour;
    public Color disabledColour;
    public SpriteRenderer sr;
    /// <summary>
    /// Tint-only targets multiply their colour by the sprite colour saved at the first enable
    /// instead of replacing it.
    /// </summary>
    public bool onlyTint;
    [HideInInspector]
    public Color originalCol;
}
public class WorldUIButton : MonoBehaviour
{
    public UnityEvent onPress;
    public UnityEvent onHover;
    public UnityEvent onHeld;

    public bool disabled;

    public string soundOverride;
    public string additionalSound;
    public bool makeSound = true;
    public WorldUIButtonTarget[] targets;

    bool hovering;
    bool originalColSaved;
    private void OnEnable()
    {
        for(int i = 0; i < targets.Length; i++)
        {
            // The sprite's colour at the first enable is saved as the base for tint-only targets.
            if (!originalColSaved) targets[i].originalCol = targets[i].sr.color;
            targets[i].sr.color = targets[i].restColour;
        }
        originalColSaved = true;
    }
    public void Press()
    {
        // Disabled buttons still respond in debug mode, and presses are ignored while the camera
        // is transitioning.
        if(disabled && !Utility.instance.DEBUG_MODE)
        {
            return;
        }
        if(FindFirstObjectByType<CameraMovement>().GetIsTransitioning() == true)
        {
            return;
        }
        // Only listeners set in the inspector are counted, so a press with none plays no sound.
        if(onPress.GetPersistentEventCount() > 0)
        {
            if (makeSound)
            {
                if (soundOverride == "")
                {
                    AudioManager.Singleton.Play("UI_Blip", Vector3.zero, 1f, 1f);
                }
                else
                {
                    AudioManager.Singleton.Play(soundOverride, Vector3.zero, 1f, 1f);
                }
            }
            if (additionalSound != "")
            {
                AudioManager.Singleton.Play(additionalSound, Vector3.zero, 1f, 1f);
            }
            onPress.Invoke();
        }
    }

    public void Hover()
    {
        if (disabled)
        {
            return;
        }
        for(int i = 0; i < targets.Length; i++)
        {
            if (targets[i].onlyTint)
            {
                targets[i].sr.color = targets[i].hoverColour * targets[i].originalCol;
            }
            else
            {
                targets[i].sr.color = targets[i].hoverColour;
            }
        }
        hovering = true;
    }
    public void UnHover()
    {
        hovering = false;
    }
    public void OnHover()
    {
        if (hovering && onHover.GetPersistentEventCount() > 0)
        {
            onHover.Invoke();
        }
    }
    private void Update()
    {
        if (disabled)
        {
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i].onlyTint)
                {
                    targets[i].sr.color = targets[i].disabledColour * targets[i].originalCol;
                }
                else
                {
                    targets[i].sr.color = targets[i].disabledColour;
                }
            }

            return;
        }


        // Held fires only if Hover ran since the last Update and the left mouse button is down.
        if (hovering && Input.GetMouseButton(0) && onHeld.GetPersistentEventCount() > 0)
        {
            onHeld.Invoke();
        }

        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i].onlyTint)
            {
                targets[i].sr.color = targets[i].restColour * targets[i].originalCol;
            }
            else
            {
                targets[i].sr.color = targets[i].restColour;
            }
        }

        UnHover();
    }

}
