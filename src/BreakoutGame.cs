/*
 * Runs the breakout minigame: a keyboard-driven paddle, a ball launched by StartGame and held at
 * ballSpeed in FixedUpdate, and a four-row breakable tilemap that EndGame refills after each lost
 * ball. BreakoutBall reports hits back through CommunicateLayerHasBeenHit, which layers in music
 * loops, and through IncrementStoneCrack, whose third hit saves the stone as broken. Once that
 * save flag is set, EndGame destroys the ball and clears the tiles, and Update and FixedUpdate
 * stop touching the ball.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class BreakoutGame : MonoBehaviour
{
    public Rigidbody2D paddle;
    public float paddleSpeed;

    public GameObject ball;
    Rigidbody2D ballRb;
    Vector3 ballStartPos;

    public float ballSpeed = 5;

    public Tilemap breakableTilemap;

    public GameObject ballExplodeParticlePrefab;

    public Tile[] rowTiles;
    public Tile[] preRowTiles;

    public bool gameIsPlaying;

    public float replenishTileDelay;
    float replenishTileDelayTracked;
    int replenishIndex;

    int stoneCrackIndex;

    public bool layer1Broken;
    public bool layer2Broken;
    public bool layer3Broken;

    void Awake()
    {
        gameIsPlaying = false;
        // The start position is recorded before EndGame, which moves the ball back to it.
        ballStartPos = ball.transform.position;
        ballRb = ball.GetComponent<Rigidbody2D>();
        // EndGame doubles as the initial reset, filling the tiles and parking the ball, or
        // removing both if the stone is already broken.
        EndGame();
        LoopingAudioManager.Singleton.EnableLoop("Breakout_Layer0", -1, 1);
    }

    private void OnDisable()
    {
        DisableMusic();
        LoopingAudioManager.Singleton.DisableLoop("Breakout_Layer0", 0.05f);
    }

    private void OnDestroy()
    {
        DisableMusic();
        LoopingAudioManager.Singleton.DisableLoop("Breakout_Layer0", 0.05f);
    }

    public void CommunicateLayerHasBeenHit(int layer)
    {
        // Rows 1 and 2 each add a music layer; other rows change nothing.
        if(layer == 1)
        {
            LoopingAudioManager.Singleton.EnableLoop("Breakout_Layer1", 7, 1);
            return;
        }

        if(layer == 2)
        {
            LoopingAudioManager.Singleton.EnableLoop("Breakout_Layer2", 7, 1);
            return;
        }
    }

    public void IncrementStoneCrack()
    {
        // The first and second hits swap crack loops, and the third breaks the stone. The count
        // carries over a lost ball, as the stone's cracked sprite does.
        stoneCrackIndex++;
        if(stoneCrackIndex == 1)
        {
            LoopingAudioManager.Singleton.EnableLoop("Breakout_StoneCrack1", 0.2f, 1);
            LoopingAudioManager.Singleton.DisableLoop("Breakout_StoneCrack2", 0.2f);
        }
        else if(stoneCrackIndex == 2)
        {
            LoopingAudioManager.Singleton.EnableLoop("Breakout_StoneCrack2", 0.2f, 1);
            LoopingAudioManager.Singleton.DisableLoop("Breakout_StoneCrack1", 0.2f);
        }
        else
        {
            AudioManager.Singleton.Play("Breakout_BreakStone");
            SaveManager.computerBreakoutStoneBroken = true;
            SaveManager.SaveNow();
            EndGame();
        }
    }

    public void DisableMusic()
    {
        LoopingAudioManager.Singleton.DisableLoop("Breakout_Layer1", 0.05f);
        LoopingAudioManager.Singleton.DisableLoop("Breakout_Layer2", 0.05f);
        LoopingAudioManager.Singleton.DisableLoop("Breakout_StoneCrack1", 0.05f);
        LoopingAudioManager.Singleton.DisableLoop("Breakout_StoneCrack2", 0.05f);
    }

    void InstantSetAllTiles(bool solid)
    {
        // Fills columns -9 to 8 and rows 0 to 3, taking each row's tile from rowTiles[y], so
        // rowTiles needs at least four entries.
        for(int x = -9; x < 9; x++)
        {
            for(int y = 0; y < 4; y++)
            {
                if(solid)
                    breakableTilemap.SetTile(new Vector3Int(x, y, 0), rowTiles[y]);
                else
                    breakableTilemap.SetTile(new Vector3Int(x, y, 0), null);
            }
        }
    }

    public void StartGame()
    {
        // Guards against relaunching a ball that is already in play.
        if (gameIsPlaying == true)
            return;

        gameIsPlaying = true;

        foreach (var sinWave in ball.GetComponentsInChildren<SimpleSinWave>())
        {
            sinWave.enabled = false;
        }

        ball.GetComponentInChildren<Rotator>().enabled = true;
        // The launch aims upward, tilted left or right by 0.2 to 0.4: xOffset 0.3 gives direction
        // (0.29, 0.96) at speed 10, which FixedUpdate then rescales to ballSpeed.
        float xOffset = Random.Range(0.2f, 0.4f);

        if (Random.Range(0, 100) > 50)
            xOffset = -xOffset;

        Vector2 dir = new Vector2(xOffset, 1);
        dir.Normalize();
        ballRb.linearVelocity = dir * 10;
    }

    public void EndGame()
    {
        DisableMusic();

        gameIsPlaying = false;

        // With the stone broken, the ball is destroyed and the field cleared instead of reset.
        if(SaveManager.computerBreakoutStoneBroken)
        {
            Destroy(ball);
            InstantSetAllTiles(false);
            return;
        }

        InstantSetAllTiles(true);

        foreach (var sinWave in ball.GetComponentsInChildren<SimpleSinWave>())
        {
            sinWave.enabled = true;
        }

        ball.GetComponentInChildren<Rotator>().enabled = false;

        // The ball's first child is unrotated so the Rotator's spin does not carry into the next
        // launch.
        ball.transform.GetChild(0).transform.eulerAngles = new Vector3(0, 0, 0);

        ball.transform.position = ballStartPos;
        ball.GetComponent<Animator>().SetTrigger("Respawn");
        ballRb.linearVelocity = Vector3.zero;

        replenishIndex = 0;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            paddle.linearVelocityX = -paddleSpeed;
        }
        else if(Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            paddle.linearVelocityX = paddleSpeed;
        }
        else
        {
            paddle.linearVelocityX = 0f;
        }

        // The paddle is clamped to local x between -6.91 and 6.91 after its velocity is set, so it
        // stays within that range.
        float paddleX = paddle.transform.localPosition.x;
        if (paddleX < -6.91f)
        {
            paddleX = -6.91f;
        }
        else if (paddleX > 6.91f)
        {
            paddleX = 6.91f;
        }

        paddle.transform.localPosition = new Vector3(paddleX, paddle.transform.localPosition.y, paddle.transform.localPosition.z);

        // The ball has been destroyed once the stone is broken, so the ball checks below must not
        // run.
        if (SaveManager.computerBreakoutStoneBroken == true)
            return;

        // end game if the ball drops below the bottom
        if(ball.transform.localPosition.y < -10)
        {
            AudioManager.Singleton.Play("Gameboy_Death");

            EndGame();
            return;
        }
    }

    private void FixedUpdate()
    {
        if (SaveManager.computerBreakoutStoneBroken == true)
            return;

        Vector2 vel = ballRb.linearVelocity;

        // A resting ball, as after EndGame, is left alone so it is not launched here.
        if (vel.sqrMagnitude < 0.001f)
            return;

        const float minAngle = 0.2f;

        // Near-flat or near-vertical paths are pushed to at least 0.2 of ballSpeed on each axis
        // before renormalising: with ballSpeed 5, (5, 0.1) becomes (5, 1) and then about (4.9,
        // 0.98).
        if (Mathf.Abs(vel.normalized.y) < minAngle)
        {
            vel.y = Mathf.Sign(vel.y == 0 ? 1 : vel.y) * minAngle * ballSpeed;
        }

        const float minAngleX = 0.2f;

        if (Mathf.Abs(vel.normalized.x) < minAngleX)
        {
            vel.x = Mathf.Sign(vel.x == 0 ? 1 : vel.x) * minAngleX * ballSpeed;
        }

        ballRb.linearVelocity = vel.normalized * ballSpeed;
    }
}
