/*
 * Scene-wide settings reached through the static instance set in Awake: tuning values for pickups,
 * springs, shadows and map markers, plus frame-rate setup in Start. It also offers static helpers
 * for action-key input and easing curves. Instance methods map mouse or canvas positions into
 * render-texture and world coordinates.
 */
using UnityEngine;
using static UnityEngine.UI.GridLayoutGroup;

public class Utility : MonoBehaviour
{
    public bool DEBUG_MODE;

    public RenderTexture cameraTexture;
    public RectTransform outputRect;
    public RectTransform canvas;
    private static Vector2 screenPixelScaler;

    public float pickupScaleSpeed = 1f;
    public float pickupSwingFactor = 300f;
    public float pickupInteractionRadius = 0.2f;
    public float pickupSwingLimit = 20f;
    public float pickupMoveToMouseLerpT = 0.5f;

    public int pickupSpriteLayerWhenHeld = 600;
    public int pickupSpriteLayerSortingBase = 200;
    public int movingSurfaceSortingOffset = 150;

    public float pickupDrawPullDistanceRequired = 3f;
    [Range(0.0f, 1.0f)]
    public float pickupDrawPullLerchFactor = 0.1f;

    public float pickupSnapToTargetSpeed = 10f;

    public static Utility instance;
    public RoomTypes roomTypes;
    private int _lastRefreshRate = -1;
    public string savePath;

   

    public float rotateOnIncorrectPlaceStrength = 7f;

    public float lockSpotSpringStiffness = 20f;
    public float lockSpotSpringDamping = 0.7f;

    public float orderRegionSpringStiffness = 20;
    public float orderRegionSpringDamping = 0.7f;


    public Color shadowColour;
    public Color shadowColourLocked;

    public float shadowDistanceFromPickupX;
    public float shadowDistanceFromPickupY;
   
    public int shadowSpriteRenderLayer; //Sprite render layer the shadow will be set to.
    
    public Color mapMarkerSelected;
    public Color mapMarkedLocked;

    [System.Serializable]
    public struct ColourPair
    {
        public Color center_mainCol;
        public Color center_highlightCol;
        public Color mainCol;
        public Color highlightCol;
    }

    

    public ColourPair[] mapMarkerColourPool;


    private void Awake()
    {
        // Other scripts read settings through this static reference, and a later Awake on another
        // Utility replaces it.
        instance = this;
    }

    void Start()
    {
        // The 250 frame cap below is meant for when vSync is off; with vSyncCount 1, the display
        // refresh paces frames.
        if (SaveManager.vSyncOn)
        {
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;

        }
        Application.targetFrameRate = 250;

        
    }

    // Update is called once per frame
    void Update()
    {
       
        
    }

    public static bool GetInputKeyDown()
    {
        // True only on the frame one of Z, X, C or Space goes down; held keys don't count.
        return
            Input.GetKeyDown(KeyCode.Z) ||
            Input.GetKeyDown(KeyCode.X) ||
            Input.GetKeyDown(KeyCode.C) ||
            Input.GetKeyDown(KeyCode.Space);
            
    }

    /// <summary>
    /// Subtracts the letterbox or pillarbox margins so the position is measured from the corner of
    /// the fitted image, still in screen pixels. Equal ratios leave it unchanged.
    /// </summary>
    public Vector3 GetMousePosition()
    {
        Vector3 mousePosition = Input.mousePosition;

        
        
        // Calculate the correct scaling of the RenderTexture
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        float renderTextureRatio = (float)cameraTexture.width / cameraTexture.height;
        float screenRatio = screenWidth / screenHeight;
        
        float marginX = 0;
        float marginY = 0;
        
        float scaledWidth = screenWidth;
        float scaledHeight = screenHeight;
        // For example, a 1920x1080 screen with a 4:3 texture gives ratio 1.78 > 1.33, so
        // scaledWidth is 1440, marginX is 240, and a mouse x of 300 becomes 60.
        if (screenRatio > renderTextureRatio)
        {
            //fill screen height, crop side
            scaledHeight = screenHeight;
            scaledWidth = scaledHeight * renderTextureRatio;
            marginX = (screenWidth - scaledWidth) * 0.5f;
        }
        else if (screenRatio < renderTextureRatio)
        {
            //fill screen width, crop top/bottom
            scaledWidth = screenWidth;
            scaledHeight = scaledWidth / renderTextureRatio;
            marginY = (screenHeight - scaledHeight) * 0.5f;
        }
        
        // Adjust the mouse position
        mousePosition.x -= marginX;
        mousePosition.y -= marginY;

        return mousePosition;
    }


    /// <summary>
    /// Given a position relative to the canvas, work out the corresponding world position in the render texture camera.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public Vector2 PixelScreenToWorld(Vector2 input)
    {
        
        
        // Calculate the scaling of the RenderTexture
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        // For example, a 320x180 texture on a 1920x1080 screen gives cameraScaleX 1/6, so canvas x
        // 960 maps to texture x 160.
        float cameraScaleX = cameraTexture.width / screenWidth;
        float cameraScaleY = cameraTexture.height / screenHeight;
        
        // anchors min=0 max=1, so should cover the full window
        cameraScaleX *= screenWidth / (outputRect.rect.width * canvas.transform.localScale.x);
        cameraScaleY *= screenHeight / (outputRect.rect.height * canvas.transform.localScale.y);

        // Scale to the RenderTexture size
        Vector2 scaledCoords = new Vector2(input.x * cameraScaleX,input.y * cameraScaleY);

        // Convert to world
        Vector3 worldPos = Camera.main.ScreenToWorldPoint(new Vector3(scaledCoords.x, scaledCoords.y, Mathf.Abs(Camera.main.transform.position.z))); 
        return new Vector2(worldPos.x, worldPos.y);
    }

    /// <summary>
    /// Clamps t and shifts it to -1..0. With the default s, the result peaks about 10% above 1 near
    /// t 0.58 and ends at exactly 1.
    /// </summary>
    public static float EaseOutBack(float t, float s = 1.70158f)
    {
        t = Mathf.Clamp01(t) - 1;
        
        return 1 + t * t * ((s + 1) * t + s);
    }
    
    /// <summary>
    /// Returns exact 0 and 1 at the ends. Between them, a sine with period 0.3 decays by 2^(-10x);
    /// for example, x 0.1 gives 1.25. Input is not clamped.
    /// </summary>
    public static float EaseOutElastic(float x)
    {
        const float freq = 2.0f * Mathf.PI / 3.0f;

        if (x == 0) 
            return 0;
        if (x == 1) 
            return 1;
        
        return Mathf.Pow(2, -10 * x) * Mathf.Sin((x * 10 - 0.75f) * freq) + 1;

    }
}
