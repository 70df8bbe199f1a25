/*
 * Decides each frame which of nine music layers should play, and fades the matching loops in or
 * out through LoopingAudioManager. Update snapshots last frame's layer flags and picks a profile
 * by priority: a zoomed camera or any scene other than GameScene first, then an open map, then the
 * loaded room's RoomConfiguration. Only when some flag differs does ApplyNewMusicProfile run, and
 * it enables or disables just the changed layers. Start has to run first because Update reads
 * currentProfile and prevProfile.
 */
using System;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.SceneManagement;


public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Index i names the loop driven by layer i of each profile.
    /// </summary>
    public string[] loopNames = new string[9];

    public float loopFadeIn = 4f;
    public float loopFadeOut = 4f;

    public float maploopFadeIn = 1f;
    public float maploopFadeOut = 0.4f;
    public float zoomLoopFadeOut = 0.05f;

    private bool profileIsMap = true;




    [Serializable]
    public class MusicProfile
    {
        [SerializeField]
        private bool[] _layers = new bool[9];

        public bool[] layers
        {
            get => _layers;
            set
            {
                // Keeps every profile at nine flags so the per-index loops stay in range. A
                // length-4 array fills flags 0–3 and leaves 4–8 false, a length-12 array keeps its
                // first nine, and null gives all false.
                if (value == null || value.Length != 9)
                {
                    Debug.LogWarning("MusicProfile layers must always be length 9. Resizing.");
                    _layers = new bool[9];
                    if (value != null)
                    {
                        for (int i = 0; i < Mathf.Min(9, value.Length); i++)
                            _layers[i] = value[i];
                    }
                }
                else
                {
                    _layers = value;
                }
            }
        }
    }

    public MusicProfile profileWhenMenuOpen;
    public MusicProfile zoomedInProfile;
    private MusicProfile currentProfile;
    private MusicProfile prevProfile;
    private bool profileIsZoom = false;

    private GeneratedMap map = null;



    public void Start()
    {
        // A fresh profile is all false, so the first apply enables every layer the menu profile
        // turns on, using loopFadeIn since profileIsMap is false.
        prevProfile = new();

        profileIsMap = false;
       
        currentProfile = profileWhenMenuOpen;
        ApplyNewMusicProfile();

        map = FindFirstObjectByType<GeneratedMap>();
    }

    public void Update()
    {
        for (int i = 0; i < currentProfile.layers.Length; i++)
        {
            // Copies values rather than the reference, because currentProfile may be swapped for a
            // shared profile object below and the comparison needs last frame's flags.
            prevProfile.layers[i] = currentProfile.layers[i];
        }

        CameraMovement cam = Camera.main.GetComponent<CameraMovement>();
        if(cam != null && cam.isZoomedIn())
        {
            currentProfile = zoomedInProfile;
            profileIsZoom = true;
        }
        else if(SceneManager.GetActiveScene().name != "GameScene")
        {
            currentProfile = zoomedInProfile;
            profileIsZoom = true;
        }
        else
        {
            profileIsZoom = false;
            if (map != null && map.mapOpen)
            {
                currentProfile = profileWhenMenuOpen;
                profileIsMap = true;
            }
            else
            {
                profileIsMap = false;
                // If the room has no loaded object or no RoomConfiguration, currentProfile keeps
                // whatever it held last frame.
                GameObject loaded = GridManager.Singleton.gridDictionary[GridManager.Singleton.currentRoomCoordinate].loadedObject;
                if (loaded != null)
                {
                    RoomConfiguration roomConfig = loaded.GetComponentInChildren<RoomConfiguration>();
                    if (roomConfig != null)
                    {
                        currentProfile = roomConfig.musicProfile;
                    }
                }
            }
        }

        if (HasProfileChanged(prevProfile, currentProfile))
        {
            ApplyNewMusicProfile();
        }        
    }

    private bool HasProfileChanged(MusicProfile a, MusicProfile b)
    {
        for (int i = 0; i < a.layers.Length; i++)
        {
            if (a.layers[i] != b.layers[i])
                return true;
        }
        return false;
    }

    private void ApplyNewMusicProfile()
    {
        for (int i = 0; i < currentProfile.layers.Length; i++)
        {
            if (prevProfile.layers[i] != currentProfile.layers[i])
            {
                if (currentProfile.layers[i])
                {
                    print("enable loop " + i);
                    float fade = loopFadeIn;
                    if(profileIsMap)
                    {
                        fade = maploopFadeIn;
                    }
                    LoopingAudioManager.Singleton.EnableLoop(loopNames[i], fade, 1f);
                }
                else
                {
                    print("disable loop " + i);
                    float fade = loopFadeOut;
                    if (profileIsMap)
                    {
                        fade = maploopFadeOut;
                    }
                    // The zoom fade-out overrides the map fade-out when both flags are set. With
                    // the defaults, a layer dropped on zooming fades in 0.05 s instead of 0.4 or
                    // 4.
                    if(profileIsZoom)
                    {
                        fade = zoomLoopFadeOut;
                    }
                    LoopingAudioManager.Singleton.DisableLoop(loopNames[i], fade);
                }
            }
        }
    }


}
