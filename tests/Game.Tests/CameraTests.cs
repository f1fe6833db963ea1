using System.Linq;
using Balance;
using UnityEngine;
using Xunit;
using static Game.Tests.HeroControlTests;
using static Game.Tests.MenuTests;

namespace Game.Tests
{
    /// <summary>The camera scripts: following, facing the camera, seeing through, isometric sorting, shaking.</summary>
    public class CameraTests
    {
        private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
        {
            Assert.True(Vector3.Distance(expected, actual) < tolerance, F(actual) + " instead of " + F(expected));
        }

        private static string F(Vector3 v) => $"({v.x:F3}, {v.y:F3}, {v.z:F3})";

        private static Vector3 Ground(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }

        /// <summary>The world's camera keeps the selected hero inside its window as it walks; the centre key and the
        /// next-hero key put the hero at the screen centre.</summary>
        [Fact]
        public void TheWorldCameraFollowsTheSelectedHero()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var heroes = R.game.world.squad.Heroes.Select(h => (Hero)h.Instance).ToList();
                Near(Ground(heroes[0].transform.position), InputController.ScreenCenterWorldPos);

                Vector3 start = heroes[0].transform.position;
                Click(Camera.main.WorldToScreenPoint(start + new Vector3(6f, 0f, 0f)));
                Frames(250);
                Near(start + new Vector3(6f, 0f, 0f), heroes[0].transform.position, 0.5f);
                Vector3 inView = Camera.main.WorldToViewportPoint(Ground(heroes[0].transform.position));
                Assert.InRange(inView.x, 0.6f - 0.01f, 0.6f + 0.01f);

                Tap(KeyCode.C);
                Near(Ground(heroes[0].transform.position), InputController.ScreenCenterWorldPos);
                Frames(5);
                Tap(KeyCode.Tab);
                Assert.Same(heroes[1], InputController.CurrentCharacter);
                Near(Ground(heroes[1].transform.position), InputController.ScreenCenterWorldPos);
            });
        }

        /// <summary>The mouse at a screen edge shows the arrow, turned toward that edge, in place of the cursor;
        /// back in the middle the cursor is back.</summary>
        [Fact]
        public void TheMouseAtAScreenEdgeShowsTheEdgeArrowInPlaceOfTheCursor()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var arrow = Resources.FindObjectsOfTypeAll<ArrowEdge>().Single();
                InputState.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
                Frames(2);
                Assert.False(arrow.gameObject.activeSelf);
                Assert.True(Cursor.visible);

                InputState.SetMousePosition(new Vector3(0f, Screen.height / 2f));
                Frames(2);
                Assert.True(arrow.gameObject.activeSelf);
                Assert.False(Cursor.visible);
                Assert.Equal(90f, arrow.transform.eulerAngles.z, 1);

                InputState.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
                Frames(2);
                Assert.False(arrow.gameObject.activeSelf);
                Assert.True(Cursor.visible);
            });
        }

        /// <summary>CameraFollow keeps the main camera's starting offset from its object, easing after it.</summary>
        [Fact]
        public void CameraFollowBringsTheCameraAfterItsObject()
        {
            MainThread.Run(() =>
            {
                var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
                camera.transform.position = new Vector3(-20f, 30f, -20f);
                var target = new GameObject("Target").AddComponent<CameraFollow>();
                Frames(1);
                target.transform.position = new Vector3(4f, 0f, 3f);
                Frames(1);
                Assert.InRange(camera.transform.position.x, -19.9f, -16.1f);
                Frames(50);
                Near(new Vector3(-16f, 30f, -17f), camera.transform.position);
            });
        }

        /// <summary>An OnCameraRotator object faces the camera and turns with it when the rotation key turns the camera.</summary>
        [Fact]
        public void OnCameraRotatorFacesTheCameraAsTheRotationKeyTurnsIt()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                var sign = new GameObject("Sign").AddComponent<OnCameraRotator>();
                Frames(1);
                Near(-Camera.main.transform.forward, sign.transform.forward, 0.001f);
                Vector3 before = sign.transform.forward;

                Tap(KeyCode.E);
                Frames(60);
                Near(-Camera.main.transform.forward, sign.transform.forward, 0.001f);
                Near(Quaternion.AngleAxis(90f, Vector3.up) * before, sign.transform.forward, 0.001f);
                Near(Camera.main.transform.up, sign.transform.up, 0.001f);
            });
        }

        /// <summary>The camera leaves out the SeeThrough layer: a trigger puts its wall's renderers there (not its bare parts) and
        /// gives them back their layer; the light panel's switch draws the layer again.</summary>
        [Fact]
        public void SeeThroughHidesTheTriggeredWallFromTheWorldCamera()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                int walls = LayerMask.NameToLayer("Walls"), seeThrough = LayerMask.NameToLayer("SeeThrough");
                Assert.Equal(0, Camera.main.cullingMask & (1 << seeThrough));

                var wall = new GameObject("Wall", typeof(MeshRenderer));
                var bare = new GameObject("Collider", typeof(BoxCollider));
                bare.transform.SetParent(wall.transform, false);
                wall.AddComponent<SeeThroughObstacle>();
                Assert.Equal(new[] { walls, walls }, new[] { wall.layer, bare.layer });

                var trigger = wall.AddComponent<SeeThroughTrigger>();
                Assert.Equal(new[] { seeThrough, walls }, new[] { wall.layer, bare.layer });
                trigger.enabled = false;
                Assert.Equal(walls, wall.layer);

                trigger.enabled = true;
                new GameObject("LightPanel").AddComponent<GlobalLightTurnOnOffUI>().STSTurnOnOff();
                Assert.NotEqual(0, Camera.main.cullingMask & (1 << seeThrough));
            });
        }

        /// <summary>An isometric sprite draws by its height; the projection and its inverse undo each other.</summary>
        [Fact]
        public void IsometricSortingAndProjection()
        {
            MainThread.Run(() =>
            {
                var unit = new GameObject("Unit", typeof(SpriteRenderer)).AddComponent<IsometricSpriteRenderer>();
                unit.transform.position = new Vector3(1f, 2.5f, 0f);
                Frames(1);
                Assert.Equal(-25, unit.GetComponent<Renderer>().sortingOrder);

                var grid = new Vector2(3f, -2f);
                Vector2 screen = Isometric.isoProjection(grid);
                Assert.True(Vector2.Distance(new Vector2(5f, 0.68f), screen) < 1e-5f);
                Assert.True(Vector2.Distance(grid, Isometric.inverseIsoProjection(screen)) < 1e-5f);
                Assert.Equal(Isometric.isoProjection(Vector2.right).normalized, Isometric.GetIsometricDirection(IsoDirection.North));
                Assert.Equal(-Isometric.GetIsometricDirection(IsoDirection.West), Isometric.GetIsometricDirection(IsoDirection.East));
            });
        }

        /// <summary>The shaker's offset grows over its first second, waves, and rides on wherever the camera is moved.</summary>
        [Fact]
        public void CameraShakerOffsetsTheCameraWithoutDrift()
        {
            MainThread.Run(() =>
            {
                var shaker = new GameObject("Camera").AddComponent<CameraShaker>();
                shaker.freq0 = new Vector3(Mathf.PI, 0f, 0f);
                shaker.amp0 = new Vector3(1f, 0f, 0f);
                shaker.amp1 = new Vector3(0f, 0.5f, 0f);
                Frames(26);
                // Half strength at half a second (the wave's x at 0.5 s is cos(pi/2) = 0).
                Near(new Vector3(0f, 0.25f, 0f), shaker.transform.position);
                Frames(75);
                Near(new Vector3(1f, 0.5f, 0f), shaker.transform.position);

                shaker.transform.position += new Vector3(10f, 0f, 0f);
                Frames(25);
                Near(new Vector3(10f, 0.5f, 0f), shaker.transform.position);
            });
        }

        /// <summary>The story's camera effect puts the shipped shaker on the main camera while its hero is selected; the
        /// shake moves the camera about the hero and, removed, leaves it still.</summary>
        [Fact]
        public void TheCameraEffectShakesTheCameraWhileItsHeroIsSelected()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var hero = InputController.CurrentCharacter;
                var shake = new CameraEffect { effect = Resources.Load<ComponentEffectDescription>("World/CameraShake") };
                hero.Entity.HandleAction(shake);
                Assert.Equal(new Vector3(0.05f, 0.05f, 0f), Camera.main.GetComponent<CameraShaker>().amp0);
                float most = 0f;
                for (int frame = 0; frame < 60; frame++, EngineHost.Frame())
                    most = Mathf.Max(most, Vector3.Distance(Ground(hero.transform.position), InputController.ScreenCenterWorldPos));
                Assert.InRange(most, 0.02f, 0.3f);

                Tap(KeyCode.Alpha2);
                Frames(2);
                Assert.Null(Camera.main.GetComponent<CameraShaker>());
                Frames(5);
                Tap(KeyCode.Alpha1);
                Assert.NotNull(Camera.main.GetComponent<CameraShaker>());

                shake.remove = true;
                hero.Entity.HandleAction(shake);
                Frames(2);
                Assert.Null(Camera.main.GetComponent<CameraShaker>());
                Vector3 settled = Camera.main.transform.position;
                Frames(10);
                Near(settled, Camera.main.transform.position, 0.0001f);
            });
        }

        /// <summary>The story's bone shaker holds the camera on the hero's bone as the bone moves, until removed.</summary>
        [Fact]
        public void TheBoneShakerHoldsTheCameraOnTheHerosBoneUntilRemoved()
        {
            MainThread.Run(() =>
            {
                WorldSessionTests.StartWorld();
                Frames(10);
                var hero = InputController.CurrentCharacter;
                var head = hero.transform.FindChildRecursively("head01");
                hero.Entity.HandleAction(new CameraBoneShaker { bone = "head01", disableCameraDrag = true });
                head.position += new Vector3(0.3f, 0.2f, 0f);
                Frames(1);
                Near(head.position - Camera.main.transform.forward * 100f, Camera.main.transform.position);

                hero.Entity.HandleAction(new CameraBoneShaker { remove = true });
                Vector3 held = Camera.main.transform.position;
                head.position += new Vector3(1f, 0f, 0f);
                Frames(1);
                Near(held, Camera.main.transform.position);
            });
        }
    }
}
