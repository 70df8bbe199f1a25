/*
 * Builds one game scene, adds several small standalone behaviours around it, then plays it and
 * checks each one in turn. The checks cover button sounds and animator triggers, line endpoints, a
 * mouse-driven parallax offset, blit sizing, the debug FPS label, a timed destroy, map-marker
 * bobbing, chip layout and output aspect. All checks share the single scene and its running clock,
 * so their order matters: the destroy timer and the parallax settling both count time spent by
 * earlier steps.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SmallBehaviourTests
{
    [Fact]
    public void SmallBehavioursDoWhatTheySayInTheGameScene()
    {
        var scene = new Scene();
        var w = scene.GameScene(scene.Room("Room0"));
        var group = scene.root.GetComponentInChildren<AudioManager>(true).soundGroups[0];
        // Appends three sounds to the audio manager's first sound group, each with one clip of the
        // same name at volume and pitch 1, so the clicks below have something to play and detect.
        group.sounds = group.sounds.Concat(new[] { "Luke", "Plush", "PhoneJiggleStone" }.Select(n => new Sound { name = n, clips = new[] { Scene.Clip(n) }, volume = 1, pitch = 1 })).ToArray();
        // Local helper: a world button at height 50 with a collider to receive clicks, an Animator
        // to record triggers, and a behaviour T whose named method is wired persistently to the
        // button's press.
        T Button<T>(string method, float x) where T : MonoBehaviour
        {
            var b = scene.Add<WorldUIButton>(typeof(T).Name, null, new Vector3(x, 50));
            b.gameObject.AddComponent<BoxCollider2D>();
            b.gameObject.AddComponent<Animator>();
            var t = b.gameObject.AddComponent<T>();
            b.onPress.AddPersistentListener(t, method);
            return t;
        }
        var luke = Button<Luke>(nameof(Luke.PressLuke), -3);
        var stone = Button<StoneJiggle>(nameof(StoneJiggle.JiggleRock), 3);

        var rope = scene.Add<InverseKinematicRope>("Rope", null, new Vector3(0, 2));
        rope.anchor = rope.transform;
        rope.end = scene.Obj("Hammer", null, new Vector3(1, 1)).transform;
        var connect = scene.Add<ConnectObjects>("Connect", null, new Vector3(1, 2, 5));
        connect.gameObject.AddComponent<LineRenderer>();
        connect.otherPickup = scene.Add<Pickup>("Other", null, new Vector3(-1, -2, 3));
        var follower = scene.Add<TranslateWithMouse>("Parallax", null, new Vector3(1, 1));
        follower.scaler = 0.5f;
        var aspect = scene.Add<MaintainAspect>("Output", w.utility.canvas.gameObject);
        var blit = scene.Add<CustomBlit>();
        // Source and destination share one 320x180 texture; that size is what the material's
        // _SourceTexSize must report below.
        blit.sourceRT = blit.destinationRT = new RenderTexture(320, 180, 0);
        blit.blitMaterial = new Material(Shader.Find("Blit"));
        scene.Add<FPSDisplay>();
        var timed = scene.Add<Destroy>();
        timed.timeUntilDestroy = 2f;
        var chips = scene.Add<DistributeChips>("Chips", null, new Vector3(10, 0));
        chips.chipPrefab = scene.Prefab("Chip");
        chips.chipCount = 3;
        chips.chipSpacing = 2f;
        scene.Play();
        Scene.Frames(2);

        // A player clicks the plush and the stone.
        Scene.Click(luke.transform.position);
        Assert.True(Scene.SoundPlayed("Luke") && Scene.SoundPlayed("Plush"));
        Scene.Click(stone.transform.position);
        Assert.True(Scene.SoundPlayed("PhoneJiggleStone"));
        Assert.Contains("Press", luke.GetComponent<Animator>().triggers);
        Assert.Contains("Jiggle", stone.GetComponent<Animator>().triggers);

        // The rope runs from anchor to end, the end turned along it; the connection is flattened.
        var line = rope.GetComponent<LineRenderer>();
        // The endpoints are anchor (0,2) and end (1,1); the direction (1,-1) points 45 degrees
        // below the x axis, hence a z rotation of 315.
        Assert.Equal(new[] { new Vector3(0, 2), new Vector3(1, 1) }, line.positions);
        Assert.Equal(315f, rope.end.eulerAngles.z, 3);
        // The z values 5 and 3 are dropped, leaving only the x and y of each object.
        Assert.Equal(new[] { new Vector3(1, 2), new Vector3(-1, -2) }, connect.GetComponent<LineRenderer>().positions);

        // The parallax object settles off its start by half the cursor's offset from the camera.
        Scene.Frames(30);
        // Only x and y are compared; with a scaler of 0.5 the follower sits at its start (1,1)
        // plus half the cursor-to-camera vector.
        var target = new Vector3(1, 1) + (w.menu.GetCursorPosition() - Camera.main.transform.position) * 0.5f;
        Assert.Equal(0f, Vector3.Distance(new Vector3(target.x, target.y), follower.transform.position), 3);

        Assert.Equal(new Vector4(320, 180, 0, 0), blit.blitMaterial.GetVector("_SourceTexSize"));
        Assert.Empty(GUI.labels);
        w.utility.DEBUG_MODE = true;
        Engine.Run(1f);
        // The label reflects frames of 1/60 s: 1000/60 rounds to 16.7 ms.
        Assert.Equal("DEBUG MODE: 16.7 ms (60 FPS)", Assert.Single(GUI.labels));
        // The 2 s timer has not yet run out after the earlier frames plus one second; the next
        // half second takes it past.
        Assert.True(timed != null);
        Engine.Run(0.5f);
        Assert.True(timed == null);

        // The map markers bob their child only, within 0.3 units.
        var node = w.map.generatedMapNodesParent.GetComponentInChildren<MapNode>();
        var bob = node.positionToModulate.localPosition;
        Scene.Frames();
        // Positions a frame apart differ, so the child moves, yet it stays within 0.3 on x and y
        // while its parent stays at its local origin.
        Assert.NotEqual(bob, node.positionToModulate.localPosition);
        Assert.True(Mathf.Abs(bob.x) <= 0.3f && Mathf.Abs(bob.y) <= 0.3f && node.transform.localPosition == Vector3.zero);

        // From the editor menu, twice: the row is rebuilt, centred on the object.
        chips.DoDistributeChips();
        // A second call must rebuild the row, not add to it: three children remain, centred on x =
        // 10 with spacing 2, giving 8, 10 and 12; Skip(1) drops the parent's own Transform.
        chips.DoDistributeChips();
        Assert.Equal(new[] { 8f, 10f, 12f }, chips.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.position.x));

        // Wider than 16:9 pillarboxes, narrower letterboxes.
        Engine.SetScreenSize(2560, 1080);
        Scene.Frames();
        var rt = aspect.GetComponent<RawImage>().rectTransform;
        // At 2560x1080 a 16:9 image is 1920 wide, 0.75 of the screen, leaving 0.125 on each side.
        Assert.Equal(0.125f, rt.anchorMin.x, 3);
        Assert.Equal(0.875f, rt.anchorMax.x, 3);
        Engine.SetScreenSize(1920, 1200);
        Scene.Frames();
        // At 1920x1200 a 16:9 image is 1080 tall, 0.9 of the screen, leaving 0.05 above and below.
        Assert.Equal(0.05f, rt.anchorMin.y, 3);
        Assert.Equal(0.95f, rt.anchorMax.y, 3);
    }
}
