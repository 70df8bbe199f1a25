/*
 * Checks zoomed mode entered through a symbol flash while a piece is held: the piece is let go,
 * the camera moves to and narrows on the target, the HUD hides, the CRT materials fade and one
 * symbol spawns. Escape then restores everything, a second disable leaves the state alone, and
 * Escape outside zoom does not move the camera off the menu.
 */
using UnityEngine;
using Xunit;
using static PickupTests;

public class ZoomTests
{
    [Fact]
    public void ZoomingInLetsGoOfThePieceAndEscapeRestoresAllOnce()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        Piece(s, room, 1, -2);
        var flash = s.Add<SymbolFlash>("Symbol", room, new Vector3(3, 1));
        flash.gameplayObject = s.Obj("Gameplay", flash.gameObject);
        flash.worldUiButton = s.Obj("Screen", flash.gameObject);
        flash.spawnPoint = flash.gameplayObject.transform;
        flash.toSpawn = s.Prefab("Symbols");
        flash.cameraSize = 1;
        var w = World(s, room);
        var hud = s.Obj("Hud");
        w.cameraMovement.hideOnZoom = new[] { hud };
        var crt = s.Add<FadeCRTOnZoom>();
        crt.fadeSpeed = 1;
        crt.crtMaterials = new[] { new Material(Shader.Find("CRT")) };
        var cancel = s.Add<CancelZoomedMode>();
        Enter(s, w);
        flash = Live<SymbolFlash>("Symbol");

        Grab(new Vector3(-2, 0));
        flash.Enter();
        Assert.True(Scene.SoundPlayed("CameraZoomClick"));
        Engine.Run(1);
        // Zooming in releases the held piece.
        Assert.Null(w.pickups.targetPickup);
        // The camera goes to the flash at (3,1) at size 1, keeping z = -100.
        Assert.Equal(new Vector3(3, 1, -100), w.camera.transform.position);
        Assert.Equal(1f, w.camera.orthographicSize);
        Assert.False(hud.activeSelf);
        // With fadeSpeed 1, one second brings the fill progress near 1.
        Assert.True(crt.crtMaterials[0].GetFloat("_FillProgress") > 0.9f);
        Assert.Single(flash.spawnPoint.GetComponentsInChildren<Transform>(), t => t.name == "Symbols(Clone)");

        Scene.Tap(KeyCode.Escape);
        Assert.Equal(new Vector3(0, 0, -100), w.camera.transform.position);
        Assert.Equal(5f, w.camera.orthographicSize);
        Assert.True(hud.activeSelf && flash.worldUiButton.activeSelf && !flash.gameplayObject.activeSelf);
        Assert.Equal(0f, crt.crtMaterials[0].GetFloat("_FillProgress"));
        flash.worldUiButton.SetActive(false);
        // A second disable must not re-enable the screen button hidden by hand.
        cancel.DisableZoomedMode();
        Assert.False(flash.worldUiButton.activeSelf);
        w.menu.Button_MenuTitle();   // Escape outside zoom leaves the camera on the menu
        Scene.Tap(KeyCode.Escape);
        Assert.Equal(new Vector3(0, 50, -100), w.camera.transform.position);
    }
}
