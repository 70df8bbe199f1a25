/*
 * Controls the platformer character. Update reads horizontal and jump input, animates the sprite,
 * runs the coyote-time and jump-buffer windows and triggers breaking tiles under the feet.
 * FixedUpdate applies the horizontal velocity and kills the player on toggling blocks. Ground is
 * detected with three downward raycasts, and death plays a sound and respawns, which rebuilds the
 * level through Gameboy and moves the player to its spawn point.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using static UnityEngine.Object;

[RequireComponent(typeof(Rigidbody2D))]
public class GameboyPlayer : MonoBehaviour
{
    /// <summary>
    /// Jump buffer: a jump key press sets it to coyoteTime and it then counts down, so a press up
    /// to that long before landing still jumps.
    /// </summary>
    private float jumpInputBuffer;
    public float speed = 8f;
    public float jumpForce = 14f;
    /// <summary>
    /// coyoteTime also sets the length of the jump buffer.
    /// </summary>
    public float coyoteTime = 0.1f;
    public float jumpDisableTime = 0.2f;

    public LayerMask groundMask;
    public LayerMask spikeLayer;
    public LayerMask starLayer;

    public Sprite sprite_idle;
    public Sprite sprite_inAir;
    public Sprite sprite_step1;
    public Sprite sprite_step2;
    public int spriteStepRotation = 20;
    public SpriteRenderer sr;

    private float stepAnimationTracked;
    public float stepAnimationTime;
    private bool stepFlipFlop;

    public float groundCheckDis;

    Rigidbody2D rb;
    Collider2D col;

    /// <summary>
    /// Positive values allow a jump: the counter is refreshed to coyoteTime while grounded and
    /// counts down in the air. Negative values are a post-jump lockout that counts up to 0, during
    /// which touching ground does not refresh it; jumpDisableTime 0.2, for example, blocks a repeat
    /// jump for 0.2 s.
    /// </summary>
    float coyoteCounter;
    /// <summary>
    /// Read in Update and applied in FixedUpdate.
    /// </summary>
    float move;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        col = GetComponent<Collider2D>();
    }

    public bool GetFlipped()
    {
        return sr.flipX;
    }

    void FixedUpdate()
    {
        rb.linearVelocityX = 0f;
        rb.linearVelocity = new Vector2(move * speed, rb.linearVelocity.y);

        // A toggling block within 0.15 of the player's position kills the player; the tilemap is
        // looked up on every physics step.
        TogglingBlockTilemap tbt = FindAnyObjectByType<TogglingBlockTilemap>();

        if(tbt != null)
        {
            if(tbt.IsTogglingBlockAtWorldPos(transform.position, 0.15f))
            {
                Die();
            }
        }
    }

    /// <summary>
    /// Probes 0.13 below the collider's bottom, at its centre and 0.1 inside each side. The first
    /// probe over a breaking-block tile triggers that block, so at most one block triggers per
    /// call.
    /// </summary>
    private void TriggerBreakingTile()
    {
        BreakingBlockTilemap bbt = GameObject.FindObjectOfType<BreakingBlockTilemap>();

        if(bbt != null)
        {
            Tilemap tilemap = bbt.GetComponent<Tilemap>();

            // Sample three points: center, left, right
            Vector3[] samplePoints = new Vector3[3];
            Bounds bounds = col.bounds;

            float y = bounds.center.y - bounds.extents.y - 0.13f; // slightly below feet

            samplePoints[0] = new Vector3(bounds.center.x, y, bounds.center.z);
            samplePoints[1] = new Vector3(bounds.min.x + 0.1f, y, bounds.center.z); // left
            samplePoints[2] = new Vector3(bounds.max.x - 0.1f, y, bounds.center.z); // right

            foreach (var point in samplePoints)
            {
                Vector3Int cellPos = tilemap.WorldToCell(point);

                if (tilemap.GetTile(cellPos) == bbt.breakingBlockTile)
                {
                    bbt.TriggerBreakBlock(new Vector2Int(cellPos.x, cellPos.y));
                    return;
                }
            }
        }

        return;
    }

    private bool IsGrounded()
    {
        Bounds bounds = col.bounds;
        // Ray length is groundCheckDis plus 0.05, so 0.1 gives 0.15. A hit by any of the three
        // rays counts, so standing on a ledge with one corner still counts as grounded.
        float checkDist = groundCheckDis + 0.05f;

        // Offsets for center and left/right corners
        Vector2 center = new Vector2(bounds.center.x, bounds.min.y);
        Vector2 left = new Vector2(bounds.min.x + 0.001f, bounds.min.y);
        Vector2 right = new Vector2(bounds.max.x - 0.001f, bounds.min.y);

        RaycastHit2D hitC = Physics2D.Raycast(center, Vector2.down, checkDist, groundMask);
        RaycastHit2D hitL = Physics2D.Raycast(left, Vector2.down, checkDist, groundMask);
        RaycastHit2D hitR = Physics2D.Raycast(right, Vector2.down, checkDist, groundMask);

        return hitC || hitL || hitR;
    }

    void Update()
    {
        // Runs every frame, whether the player is grounded or in the air.
        TriggerBreakingTile();

        // Zero input keeps the sprite's last facing.
        move = Input.GetAxisRaw("Horizontal");

        // flip based on input
        if (move < 0)
            sr.flipX = true;
        else if (move > 0)
            sr.flipX = false;


        if (IsGrounded()) // GROUNDED
        {
            if(coyoteCounter >= 0f)
            {
                coyoteCounter = coyoteTime;
            }

            if (move != 0)
            {
                stepAnimationTracked += Time.deltaTime;

                // Each time stepAnimationTime elapses while walking, a step sound plays and the
                // step frames alternate, the first lifted and each with an opposite tilt.
                if(stepAnimationTracked > stepAnimationTime)
                {
                    stepAnimationTracked = 0f;
                    stepFlipFlop = !stepFlipFlop;

                    AudioManager.Singleton.Play("Gameboy_Step", new Vector3(), 1f, 1f);

                    if (stepFlipFlop)
                    {
                        sr.sprite = sprite_step1;
                        sr.transform.localPosition = new Vector3(0f, 0.1f, 0f);
                        sr.transform.rotation = Quaternion.Euler(0f, 0f, spriteStepRotation);
                    }
                    else
                    {
                        sr.transform.localPosition = new Vector3(0f, 0f, 0f);
                        sr.sprite = sprite_step2;
                        sr.transform.rotation = Quaternion.Euler(0f, 0f, -spriteStepRotation);
                    }
                }
            }
            else
            {
                sr.transform.localPosition = new Vector3(0f, 0f, 0f);
                sr.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                sr.sprite = sprite_idle;
            }
        }
        else // IN AIR
        {
            sr.transform.localPosition = new Vector3(0f, 0f, 0f);

            // Pushed past the threshold so that the first moving frame after landing steps at
            // once.
            stepAnimationTracked = stepAnimationTime + 1f;
            sr.sprite = sprite_inAir;
            if (coyoteCounter > 0f) coyoteCounter -= Time.deltaTime;
        }

        // Any of Z, X, C, Space or W buffers a jump.
        if (Input.GetKeyDown(KeyCode.Z) || Input.GetKeyDown(KeyCode.X) || Input.GetKeyDown(KeyCode.C) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.W))
        {
            jumpInputBuffer = coyoteTime;
        }
        else
        {
            jumpInputBuffer -= Time.deltaTime;
        }

        // A jump needs both a buffered press and a positive coyote counter; the counter then
        // enters the lockout at -jumpDisableTime.
        if (jumpInputBuffer > 0f && coyoteCounter > 0f)
        {
            AudioManager.Singleton.Play("Gameboy_Jump", new Vector3(), 1f, 1f);
            jumpInputBuffer = 0f;
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            coyoteCounter = -jumpDisableTime;
        }
        else if(coyoteCounter < 0f)
        {
            // The lockout recovers toward 0 both in the air and on the ground.
            coyoteCounter += Time.deltaTime;
        }
    }

    /// <summary>
    /// Editor aid that draws the ground rays, starting from points 0.05 in from the corners.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!col) col = GetComponent<Collider2D>();

        Bounds b = col.bounds;
        float checkDist = groundCheckDis + 0.05f;

        Vector2 pCenter = new Vector2(b.center.x, b.min.y);
        Vector2 pLeft = new Vector2(b.min.x + 0.05f, b.min.y);
        Vector2 pRight = new Vector2(b.max.x - 0.05f, b.min.y);

        Gizmos.color = Color.green;
        Gizmos.DrawLine(pCenter, pCenter + Vector2.down * checkDist);
        Gizmos.DrawLine(pLeft, pLeft + Vector2.down * checkDist);
        Gizmos.DrawLine(pRight, pRight + Vector2.down * checkDist);
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if(IsInLayerMask(other.collider.gameObject.layer, spikeLayer))
        {
            Die();
        }
    }

    private bool IsInLayerMask(int layer, LayerMask mask)
    {
        // Tests the layer's bit in the mask; layer 8, for example, checks the bit with value 256.
        return (mask.value & (1 << layer)) != 0;
    }

    private void Die()
    {
        AudioManager.Singleton.Play("Gameboy_Death", new Vector3(), 1f, 1f);
        Respawn();
    }

    /// <summary>
    /// Needs an Animator on this object. Rebuilds the Gameboy's current level, stops all motion and
    /// moves the player to the new level's spawn point.
    /// </summary>
    public void Respawn()
    {
        GetComponent<Animator>().SetTrigger("Respawn");
        Gameboy g = FindFirstObjectByType<Gameboy>();
        g.SpawnLevel();
        rb.linearVelocity = Vector2.zero;
        transform.position = g.GetSpawnPos();
    }
}
