/*
 * Drives the star row and completion animation for the current room's win conditions. InitWinStars
 * sets how many stars show and lights as many as the save data lists as completed. AddWin animates
 * the next star, lays the row out centred, unlocks the room and its right-hand neighbour, and
 * saves. hasWon stops WinConfigurations from evaluating again until DisableWinStars or
 * InitWinStars resets it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.XInput;

public class WinStars : MonoBehaviour
{
    public Animator[] winStars;
    /// <summary>
    /// Number of stars already lit in this room; the star at this position plays the full animation
    /// on the next win.
    /// </summary>
    private int winCounter;
    private int numOfWinConditions;
    public Animator onCompleteAnimator;

    public float spritePadding;
    public float middlePannelEdgePadding;
    // the moving panel (UI Panel) whose width we control
    public Transform middlePanel;

    public static WinStars Singleton;
    /// <summary>
    /// Read by WinConfigurations to skip evaluation after a win.
    /// </summary>
    private bool hasWon;
    private bool wiped;
    private void Awake()
    {
        // The latest instance to wake becomes the shared instance.
        Singleton = this;
    }
    public void AcknowledgeWinScreenWipe()
    {
        wiped = true;
    }

    public bool GetHasWinScreenWiped()
    {
        return wiped;
    }

    public bool GetHasWon()
    {
        return hasWon;
    }

    public void DisableWinStars()
    {
        onCompleteAnimator.SetBool("Complete", false);
        for (int i = 0; i < winStars.Length; i++)
        {
            winStars[i].gameObject.SetActive(false);
            // Logs once for each star beyond the fourth.
            if (i >= 4)
            {
                Debug.LogError("Only 4 win stars are allowed per room");
            }
        }

        hasWon = false;
        wiped = false;

        
    }

    public IEnumerator DelayWinStateGeneration()
    {
        // Waits one frame before building the win state.
        yield return null;
        WinConfigurations.AutomaticallyGenerateWinState();
    }
    public void HideWinAnimator()
    {
        onCompleteAnimator.SetBool("Complete", false);
        onCompleteAnimator.SetBool("CompleteInstant", false);
        wiped = false;
    }
    /// <summary>
    /// Requires saveData.winsCompleted to have at least four entries, and numberOfWinConditions to
    /// be no larger than the star count.
    /// </summary>
    public void InitWinStars(RoomSaveData saveData, int numberOfWinConditions, bool winByDefault)
    {
        hasWon = winByDefault;
        wiped = winByDefault;
        onCompleteAnimator.SetBool("Complete", false);
        onCompleteAnimator.SetBool("CompleteInstant", false);

        for (int i = 0; i < winStars.Length; i++)
        {
            winStars[i].gameObject.SetActive(false);
        }

        winCounter = 0;
        int winsCompleted = 0;
        // Only the count of completed wins matters, not which ones, because stars fill from the
        // left. Example: winsCompleted {false, true, false, false} with three conditions lights
        // star 0 and locks stars 1 and 2.
        for (int i = 0; i < 4; i++)
        {
            if (saveData.winsCompleted[i])
            {
                winsCompleted++;
            }
        }
        numOfWinConditions = numberOfWinConditions;
        for (int i = 0; i < numberOfWinConditions; i++)
        {
            winStars[i].gameObject.SetActive(true);
            if (i < winsCompleted)
            {
                winStars[i].SetTrigger("InstantUnlock");
                winCounter++;
            }
            else
            {
                winStars[i].SetTrigger("InstantLock");
            }
        }
        // A room won by default shows its completion panel at once and counts as both won and
        // wiped.
        if (winByDefault)
        {
            onCompleteAnimator.SetBool("CompleteInstant", true);
            onCompleteAnimator.SetBool("Complete", true);
        }
    }

    public void Update()
    {
        // The Return key adds a win for condition 0 only in debug mode, because the key check is
        // the body of this if.
        if (Utility.instance.DEBUG_MODE)

        if (Input.GetKeyDown(KeyCode.Return))
        {
            AddWin(0);
        }
    }

    public void AddWin(int winConditionIndex)
    {     
        FindFirstObjectByType<WinConfigurations>().InvokeWinFunc(winConditionIndex);
        hasWon = true;
        // Start with crate 0 at the far left, then space outward.
        float startX = -((numOfWinConditions - 1) * spritePadding) / 2f;

        // Deactivate all star GameObjects first
        for (int i = 0; i < winStars.Length; i++)
        {
            winStars[i].gameObject.SetActive(false);
        }

        // Positions are centred on zero; for example, three conditions with padding 100 give x =
        // -100, 0 and 100. The newly earned star animates, earlier stars unlock instantly, and
        // later ones stay locked.
        for (int i = 0; i < numOfWinConditions; i++)
        {
            winStars[i].gameObject.SetActive(true);

            RectTransform starRect = winStars[i].GetComponent<RectTransform>();
            starRect.anchoredPosition = new Vector2(startX + (i * spritePadding), starRect.anchoredPosition.y);

            if (winCounter == i)
            {
                winStars[i].SetTrigger("Complete");
            }
            else if (winCounter > i)
            {
                winStars[i].SetTrigger("InstantUnlock");
            }
            else
            {
                winStars[i].SetTrigger("InstantLock");
            }
        }

        // Update the middle panel width to match the visible stars
        UpdateMiddlePanelWidth();

        // Incremented after layout, so the star at the old count is the one that animates.
        winCounter++;
        onCompleteAnimator.SetBool("Complete", true);

        // Update local state immediately
        GridManager grid = GridManager.Singleton;
        RoomSaveData data = grid.gridDictionary[grid.currentRoomCoordinate].saveData;
        data.winsCompleted[winConditionIndex] = true;
        data.locked = false;
        GeneratedMap.Singleton.UpdateMapMarkerVisual(grid.currentRoomCoordinate, grid.gridDictionary[grid.currentRoomCoordinate]);
        // Unlock the next room if there is one, next to current room
        Vector2Int currentCoordinate = grid.currentRoomCoordinate;
        // Unlocks the first room found one or two cells to the right; finding a room one cell away
        // ends the search.
        for (int offset = 1; offset <= 2; offset++)
        {
            Vector2Int coordinate = currentCoordinate + Vector2Int.right * offset;
            if (grid.gridDictionary.ContainsKey(coordinate))
            {
                grid.gridDictionary[coordinate].saveData.locked = false;
                GeneratedMap.Singleton.UpdateMapMarkerVisual(coordinate, grid.gridDictionary[coordinate]);
                break;
            }
        }
        // Saved immediately so the win and the unlocked rooms persist.
        SaveManager.SaveNow();
    }

    private void UpdateMiddlePanelWidth()
    {
        // The width changes only if the panel is a RectTransform.
        var rect = middlePanel as RectTransform;
        if (rect == null)
        {
            return;
        }

        // Make sure we only consider the valid participant stars (clamped to array size).
        int participantCount = Mathf.Clamp(numOfWinConditions, 0, winStars.Length);

        if (participantCount <= 0)
        {
            // nothing to show — collapse to edge padding only
            float emptyWidth = middlePannelEdgePadding * 2f; // left+right padding, no stars
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, emptyWidth);
            return;
        }

        // Find the widest sprite among the participants (visible ones) to keep spacing consistent.
        float maxSpriteWidth = 0f;
        // The widest scaled star sets the width. Example: three stars, padding 100, widest star 64
        // and edge padding 20 give 200 + 64 + 40 = 304.
        for (int i = 0; i < participantCount; i++)
        {
            RectTransform rt = winStars[i].GetComponent<RectTransform>();
            if (rt == null) continue;
            // include scale so visually sized sprites measure correctly
            float adjustedWidth = rt.rect.width * rt.localScale.x;
            if (adjustedWidth > maxSpriteWidth) maxSpriteWidth = adjustedWidth;
        }

        // total = (N - 1) * gap + width_of_widest_sprite + left/right padding
        float newWidth = (participantCount - 1) * spritePadding + maxSpriteWidth + 2f * middlePannelEdgePadding;

        // Set width while keeping current height
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
    }
}
