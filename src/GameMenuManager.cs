/*
 * Runs the menu screens and the software cursor. SetCurrentMenu stores the menu, shows the
 * map-only or settings-only objects and moves the main camera to that menu's anchor.
 * StartAfterSaveLoaded copies stored volume, vSync and fullscreen values into the UI and screen,
 * so it needs the save already loaded. Each LateUpdate animates the settings elements' pop-in
 * while that menu is open, then places the cursor sprite at the mouse's world position or at an
 * override position, easing between them after the override is switched. Every setting change is
 * written to SaveManager and saved at once.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class GameMenuManager : MonoBehaviour
{
    private CurrentMenu currentMenu;

    [Header("Settings")]
    [SerializeField] private float cursorMoveSpeed = 10f;
    /// <summary>
    /// This is the rate of the exponential cursor ease in LateUpdate: each frame the cursor covers
    /// 1 - e^(-speed·deltaTime) of the remaining gap, so 10 at 0.016 s covers about 0.15 of it.
    /// </summary>
    [SerializeField] private float cursorTransitionSpeed = 0.1f;

    [Header("Cursor")]
    [SerializeField] private GameObject cursor;
    /// <summary>
    /// Indexed by the CursorState value; SetCursorState keeps only the matching child active.
    /// </summary>
    public GameObject[] cursorChildArray;
    private CursorState cursorState;
    private float cursorTransitionSpeedTracked;

    /// <summary>
    /// SetCurrentMenu indexes menuScreenCameraPositions by the CurrentMenu value, so its order must
    /// follow that enum.
    /// </summary>
    [Header("Menus")]
    public Transform[] menuScreenCameraPositions;
    public Vector3 targetCameraPosition;

    [Header("Sliders")]
    [SerializeField] private Slider volumeSlider;
    [SerializeField] private Slider musicSlider;

    private bool isTransitioning;
    /// <summary>
    /// Holds the override flag as it stood at the end of the previous LateUpdate, so
    /// SetOverrideCursor can spot a switch.
    /// </summary>
    private bool lastOverrideCursorState;
    private bool overrideCursor;
    private Vector3 overrideCursorPosition;

    /// <summary>
    /// The cursor sprite is drawn here and GetCursorPosition reports it; during an ease it lags
    /// behind the mouse or the override target.
    /// </summary>
    private Vector3 currentCursorPosition;

    /// <summary>
    /// SetCurrentMenu toggles each group as a whole, so a group is active only while its menu is
    /// current.
    /// </summary>
    public GameObject[] onlyEnableOnSettings;
    public GameObject[] onlyEnableOnMap;

    [Header("Settings settings")]
    public GameObject[] settingsMenuElementsReference;

    public GameObject vSyncOnText;
    public GameObject vSyncOffText;

    public GameObject fullscreenOnText;
    public GameObject fullscreenOffText;

    public Animator vSyncJolt;
    public Animator fullscreenJolt;

    /// <summary>
    /// Holds per-element pop-in state: popInTracked below 0 means the element is still waiting, and
    /// it is clamped to 0..1 as animation progress. playSound lets each element trigger the pop
    /// sound once.
    /// </summary>
    [Serializable]
    private class SettingItem
    {
        public bool playSound;
        public float popInTracked;
        public Vector2 initalScale;
        public GameObject go;
    }


    private List<SettingItem> settingMenuElements;
    public static GameMenuManager Singleton;
    /// <summary>
    /// The initial scales are captured here, before RecomputeSettingsPopIn can zero any element's
    /// scale, because the animation scales back toward them.
    /// </summary>
    private void Awake()
    {
        Singleton = this;

        Cursor.visible = false; // Hide default cursor
        Cursor.lockState = CursorLockMode.Confined; // Keep mouse inside window

        currentMenu = CurrentMenu.Title;

        settingMenuElements = new List<SettingItem>();
        for(int i = 0; i < settingsMenuElementsReference.Length; i++)
        {
            SettingItem item = new SettingItem();
            item.go = settingsMenuElementsReference[i];
            item.initalScale = new Vector2(settingsMenuElementsReference[i].transform.localScale.x, settingsMenuElementsReference[i].transform.localScale.y);
            settingMenuElements.Add(item);
        }
    }

    /// <summary>
    /// Every value comes from SaveManager, so the sliders, vSync and fullscreen match the stored
    /// settings only if the save is loaded before this call.
    /// </summary>
    public void StartAfterSaveLoaded() // LIKE UNITY AND ITS UPDATE ORDER
    {
        volumeSlider.value = SaveManager.soundVolume;
        musicSlider.value = SaveManager.musicVolume;
        // Seeds the drawn cursor position, so the first ease starts from where the cursor object
        // already sits.
        currentCursorPosition = cursor.transform.position;
        SetCurrentMenu(CurrentMenu.Title);

        SetVSync(SaveManager.vSyncOn);
        SetFullscreen(SaveManager.fullscreen);
    }

    public Vector3 GetCursorPosition()
    {
        return currentCursorPosition;
    }

    /// <summary>
    /// Returns the unsmoothed mouse position in world space, whereas GetCursorPosition returns the
    /// eased sprite position.
    /// </summary>
    public Vector3 GetRealCursorPosition()
    {
        Vector3 pos = Utility.instance.GetMousePosition();
        return Utility.instance.PixelScreenToWorld(new Vector2(pos.x, pos.y));
    }

    public CurrentMenu GetCurrentMenu()
    {
        return currentMenu;
    }

    public void SetCurrentMenu(CurrentMenu currentMenu)
    {
        this.currentMenu = currentMenu;

        bool showMapObjects = false;
        bool showSettingsObjects = false;

        // Map-only objects stay hidden when no GeneratedMap exists, even on the map menu.
        if(currentMenu == CurrentMenu.Map)
        {
            if(GeneratedMap.Singleton != null)
            {
                showMapObjects = true;
                GeneratedMap.Singleton.RecomputeCellPopIn();
            }
        }

        if(currentMenu == CurrentMenu.Settings)
        {
            showSettingsObjects = true;
            RecomputeSettingsPopIn();
        }

        for (int i = 0; i < onlyEnableOnMap.Length; i++)
        {
            onlyEnableOnMap[i].SetActive(showMapObjects);
        }

        for (int i = 0; i < onlyEnableOnSettings.Length; i++)
        {
            onlyEnableOnSettings[i].SetActive(showSettingsObjects);
        }

        // Only x and y move to the menu's anchor and the camera keeps its z; Settings, for
        // example, uses element (int)CurrentMenu.Settings.
        Camera.main.transform.position = new Vector3(menuScreenCameraPositions[(int)currentMenu].position.x, menuScreenCameraPositions[(int)currentMenu].position.y, Camera.main.transform.position.z);
    }

    public void RecomputeSettingsPopIn()
    {
        for (int i = 0; i < settingMenuElements.Count; i++)
        {
            // Each element starts further below zero, so they pop in one after another at
            // popInDelay steps; with no generated map they show at once.
            settingMenuElements[i].popInTracked = GeneratedMap.Singleton != null ? -GeneratedMap.Singleton.popInDelay * i : 1f;
            settingMenuElements[i].playSound = true;

            // Zero scale hides each element until UpdateSettingsAnimatedCells grows it; with
            // popInDelay 0.1, the third element starts at -0.2 and appears once popInSpeed has
            // added 0.2.
            settingMenuElements[i].go.transform.localScale = Vector3.zero;
        }
    }

    public void SliderVolume_ChangeValue()
    {
        // Each slider change is written to the save at once.
        SaveManager.soundVolume = volumeSlider.value;
        SaveManager.SaveNow();
    }

    public void SliderMusic_ChangeValue()
    {
        SaveManager.musicVolume = musicSlider.value;
        SaveManager.SaveNow();
    }

    public void Button_MenuTitle()
    {
        // Menu switches are ignored while CameraMovement is mid-transition; the settings and map
        // buttons do the same.
        if (GameObject.FindFirstObjectByType<CameraMovement>().GetIsTransitioning())
        {
            return;
        }
        SetCurrentMenu(CurrentMenu.Title);
    }

    public void Button_MenuSettings()
    {
        if (GameObject.FindFirstObjectByType<CameraMovement>().GetIsTransitioning())
        {
            return;
        }
        SetCurrentMenu(CurrentMenu.Settings);
    }

    public void Button_MenuMap()
    {
        if (GameObject.FindFirstObjectByType<CameraMovement>().GetIsTransitioning())
        {
            return;
        }
        SetCurrentMenu(CurrentMenu.Map);
    }

    public void Button_ResetSave()
    {
        // Starts the transition to IntroScene first, then resets the save data at Utility's save
        // path.
        GameObject.FindFirstObjectByType<CameraMovement>().TransitionScene("IntroScene");
        SaveManager.ResetData(Utility.instance.savePath);
    }

    public void Button_ToggleVSync(int joltDirection)
    {
        SetVSync(!SaveManager.vSyncOn);
        SaveManager.SaveNow();
        // Any value other than DialogueJoltType.Left plays the Right jolt.
        if (joltDirection == (int)DialogueJoltType.Left)
        {
            vSyncJolt.SetTrigger("Left");
        }else
        {
            vSyncJolt.SetTrigger("Right");
        }
    }

    private void SetVSync(bool state)
    {
        SaveManager.vSyncOn = state;
        if(SaveManager.vSyncOn)
        {
            // A vSyncCount of 1 waits for every vertical blank, and 0 turns vSync off.
            QualitySettings.vSyncCount = 1;
            vSyncOnText.gameObject.SetActive(true);
            vSyncOffText.gameObject.SetActive(false);
        }
        else
        {
            QualitySettings.vSyncCount = 0;
            vSyncOnText.gameObject.SetActive(false);
            vSyncOffText.gameObject.SetActive(true);
        }
    }

    public void Button_ToggleFullscreen(int joltDirection)
    {
        SetFullscreen(!SaveManager.fullscreen);
        SaveManager.SaveNow();
        if (joltDirection == (int)DialogueJoltType.Left)
        {
            fullscreenJolt.SetTrigger("Left");
        }
        else
        {
            fullscreenJolt.SetTrigger("Right");
        }
    }

    private void SetFullscreen(bool state)
    {
        SaveManager.fullscreen = state;
        Screen.fullScreen = SaveManager.fullscreen;
        // Fullscreen uses the display's native size and confines the mouse. Windowed mode divides
        // each side by 1.05 and frees the mouse, so 1920x1080 becomes 1829x1029.
        if (SaveManager.fullscreen)
        {
            Cursor.lockState = CursorLockMode.Confined;
            Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.ExclusiveFullScreen);
            fullscreenOnText.gameObject.SetActive(true);
            fullscreenOffText.gameObject.SetActive(false);
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Screen.SetResolution(Mathf.RoundToInt(Display.main.systemWidth / 1.05f), Mathf.RoundToInt(Display.main.systemHeight / 1.05f), FullScreenMode.Windowed);
            fullscreenOnText.gameObject.SetActive(false);
            fullscreenOffText.gameObject.SetActive(true);
        }
            
    }

    public void SetCursorState(CursorState state)
    {
        // cursorState starts at the enum's default value, so a call with that value before any
        // other change leaves the children as they are.
        if (cursorState == state)
        {
            return;
        }
        else
        {
            for (int i = 0; i < cursorChildArray.Length; i++)
            {
                if (i == (int)state)
                {
                    cursorChildArray[i].SetActive(true);
                }
                else
                {
                    cursorChildArray[i].SetActive(false);
                }
            }

            cursorState = state;
        }
    }

    public void SetOverrideCursor(bool doOverride)
    {
        // The comparison is against last frame's flag, so a switch turns on the smooth ease, which
        // LateUpdate runs until the cursor reaches its new target.
        if(doOverride != lastOverrideCursorState)
        {
            Debug.Log("transition");
            isTransitioning = true;
            cursorTransitionSpeedTracked = 0f;
        }

        overrideCursor = doOverride;
    }

    public void SetOverrideCursorPosition(Vector3 position)
    {
        overrideCursorPosition = position;
    }

    public void UpdateSettingsAnimatedCells(bool subtract = true)
    {
        bool playPopSound = false;

        // Scales each element from its popInTracked progress; passing subtract as false reapplies
        // the scale without advancing the progress.
        foreach (SettingItem item in settingMenuElements)
        {
            if (item != null && item.go != null)
            {
                // ---- Pop-In Logic ----
                if (subtract && GeneratedMap.Singleton != null)
                {
                    item.popInTracked += GeneratedMap.Singleton.popInSpeed * Time.deltaTime; // adjust speed if needed
                }

                // Waiting elements have negative progress and are treated as t 0 until their
                // progress passes zero.
                float t = Mathf.Clamp01(item.popInTracked);

                // An element counts once, on the first frame its progress passes 0; several
                // elements crossing in one frame still give a single sound below.
                if (t > 0 && item.playSound)
                {
                    playPopSound = true;
                    item.playSound = false;
                }

                // Bouncy overshoot (EaseOutBack)
                float scaleFactor = Utility.EaseOutBack(t, 1.7f);

                // Build target scale from initial scale (X,Y from initialScale, Z=0)
                Vector3 targetScale = Vector3.one * scaleFactor * item.initalScale;

                // CASE: setting item fill cells never scale x
                targetScale.x = item.initalScale.x;

                // As a result, only the y scale follows the curve.
                item.go.transform.localScale = targetScale;
            }
        }

        if(playPopSound)
        {
            AudioManager.Singleton.Play("UI_Map_Propogate");
        }
    }

    public void LateUpdate()
    {
        if (currentMenu == CurrentMenu.Settings)
        {
            UpdateSettingsAnimatedCells();
        }

        // While the camera transitions or is zoomed in, the cursor is shrunk by the zoom scaler,
        // so a scaler of 4 gives a scale of 0.25.
        if (GameObject.FindFirstObjectByType<CameraMovement>().GetIsTransitioning() || GameObject.FindFirstObjectByType<CameraMovement>().isZoomedIn())
        {
            cursor.SetActive(true);

            cursor.transform.localScale = new Vector3(1, 1, 1) / GameObject.FindFirstObjectByType<CameraMovement>().GetZoomedInScaler();
        }
        else
        {
            cursor.transform.localScale = new Vector3(1, 1, 1);
            cursor.SetActive(true);
        }
        Vector3 targetPos;

        if (overrideCursor)
        {
            targetPos = overrideCursorPosition;
        }
        else
        {
            // 1. Convert mouse position to world
            Vector3 mPos = Utility.instance.GetMousePosition();
            targetPos = Utility.instance.PixelScreenToWorld(new Vector2(mPos.x, mPos.y));
        }


        // Smooth mode ends by snapping once the cursor is within 0.01 of the target; a target that
        // keeps moving keeps the ease going.
        if (isTransitioning)
        {
            // ---- SMOOTH MODE ----

            // Calculate smoothing factor (frame-rate independent)
            float t = 1f - Mathf.Exp(-cursorTransitionSpeed * Time.deltaTime);

            // Move cursor toward target smoothly
            currentCursorPosition = Vector3.Lerp(currentCursorPosition, targetPos, t);

            // Stop transition when close enough
            if (Vector3.Distance(currentCursorPosition, targetPos) < 0.01f)
            {
                currentCursorPosition = targetPos; // snap to final position
                isTransitioning = false;          // exit smooth mode
            }
        }

        // This is not an else: it also runs on the frame the ease finishes, and after that the
        // cursor follows the target exactly each frame.
        if(!isTransitioning)
        {
            // ---- INSTANT FOLLOW MODE ----
            currentCursorPosition = targetPos;
        }


        cursor.transform.position = currentCursorPosition;

        // Recorded after positioning, so SetOverrideCursor compares the next request with this
        // frame's state.
        lastOverrideCursorState = overrideCursor;
    }
}
