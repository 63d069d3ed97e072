/*
 * Runs the effects demo scene and the game through Launch and checks particle systems, rotations,
 * lights and destruction by reading the printed screen. Line finds an object's row by its exact
 * name, Vec reads a "pos" or "rot" triple from that row, and Gone returns the "Destroyed:" line.
 * The last tests reach into game types by reflection through launch.Type, so every object belongs
 * to that launch's own load context. Each test makes a fresh launch with its own data folder and
 * the default seed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace FruitLink.Tests
{
    /// <summary>The effects in the game, the effects demo through its start, and the public calls.</summary>
    public class EffectsTests
    {
        static Launch Demo()
        {
            // A fresh data folder with the "effects" scene and the default seed 7.
            return new Launch(Launch.NewData(), "effects");
        }

        /// <summary>The object's line on the screen ("" when it is not listed).</summary>
        static string Line(string screen, string name)
        {
            // The name must be followed by two spaces, so "Random translate" does not match the
            // "Random translate (gravity)" row; only the first matching row is returned.
            return screen.Split('\n').FirstOrDefault(l => l.StartsWith("  " + name + "  ")) ?? "";
        }

        /// <summary>The object's "pos" or "rot" on the screen.</summary>
        static float[] Vec(string screen, string name, string what)
        {
            // When the row or the triple is missing, the groups are empty and float.Parse throws,
            // failing the test.
            Match m = Regex.Match(Line(screen, name), what + @" \(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
            return Enumerable.Range(1, 3).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        static string Gone(string screen)
        {
            // First throws when the screen has no "Destroyed:" line.
            return screen.Split('\n').First(l => l.StartsWith("Destroyed:"));
        }

        [Fact]
        public void NextAndPreviousWrapOverThreeLoopingSystemsShowingOnlyTheCurrentOnesCount()
        {
            using (Launch launch = Demo())
            {
                // System k shows 10·k particles after a second, the inactive ones show 0, two
                // nexts from 2 wrap to 1 (2→3→1), and previous from 1 wraps to 3.
                Assert.Contains("Looping system 1 of 3, particles 10;", launch.Run("wait 1"));
                string screen = launch.Run("click next", "wait 1");
                Assert.Contains("Looping system 2 of 3, particles 20;", screen);
                Assert.Matches("inactive .* particles 0$", Line(screen, "Looping system 1"));
                Assert.Contains("Looping system 1 of 3", launch.Run("click next", "click next"));
                Assert.Contains("Looping system 3 of 3, particles 30;", launch.Run("click previous", "wait 1"));
            }
        }

        [Fact]
        public void MouseFollowAndMouseRotateCameraFollowThePointer()
        {
            using (Launch launch = Demo())
            {
                // Rotation is switched off first so that the rig does not move the camera while
                // the pointer goes to the corner at 1080, 1920.
                string screen = launch.Run("click rotate off", "mouse 1080 1920", "wait 4");
                float[] follow = Vec(screen, "Mouse follow", "pos");
                Assert.True(follow[0] > 2 && follow[1] > 4, Line(screen, "Mouse follow"));
                float[] camera = Vec(screen, "Main Camera", "rot");
                Assert.InRange(camera[0], 4.9f, 5f);
                // 355 to 355.6 degrees of yaw is −5 to −4.4, the mirror of the 5 to 5.6 range
                // checked after the pointer moves to 0, 0.
                Assert.InRange(camera[1], 355f, 355.6f);
                screen = launch.Run("mouse 0 0", "wait 4");
                Assert.True(Vec(screen, "Mouse follow", "pos")[1] < -4);
                Assert.InRange(Vec(screen, "Main Camera", "rot")[1], 5f, 5.6f);
            }
        }

        [Fact]
        public void RotateOffStopsEveryRotatingCameraAndTheBillboardFacesTheCamera()
        {
            using (Launch launch = Demo())
            {
                // The screen before any time passes, to compare with the positions after one
                // second.
                string start = launch.Run("show");
                string on = launch.Run("wait 1");
                string off = launch.Run("click rotate off", "wait 1");
                Assert.Contains("camera rotation off", off);
                foreach (string turning in new[] { "Camera rig", "Side camera" })
                {
                    Assert.NotEqual(Vec(start, turning, "pos"), Vec(on, turning, "pos"));
                    // With rotation off, a further second leaves both turning cameras where they
                    // were.
                    Assert.Equal(Vec(off, turning, "pos"), Vec(launch.Run("wait 1"), turning, "pos"));
                }
                string screen = launch.Run("click rotate on", "wait 1");
                Assert.NotEqual(Vec(off, "Camera rig", "pos"), Vec(screen, "Camera rig", "pos"));
                float[] camera = Vec(screen, "Main Camera", "rot");
                float[] billboard = Vec(screen, "Billboard", "rot");
                // The billboard faces back at the camera: for a camera at (5, 10) the billboard
                // must be at (355, 190), to one decimal place.
                Assert.Equal((camera[1] + 180) % 360, billboard[1], 1);
                Assert.Equal((360 - camera[0]) % 360, billboard[0], 1);
            }
        }

        [Fact]
        public void RandomDirectionAndRandomTranslationOneWithGravity()
        {
            using (Launch launch = Demo())
            {
                string screen = launch.Run("wait 1");
                float[] dir = Vec(screen, "Random dir", "rot");
                // A random direction turns only about y, strictly between 0 and 360.
                Assert.True(dir[0] == 0 && dir[2] == 0 && dir[1] > 0 && dir[1] < 360);
                float[] plain = Vec(screen, "Random translate", "pos");
                // The plain random translation moves only along positive z.
                Assert.True(plain[0] == 0 && plain[1] == 0 && plain[2] > 0, Line(screen, "Random translate"));
                float[] falling = Vec(screen, "Random translate (gravity)", "pos");
                // The expected y is −9.81·61/60 ≈ −9.97, compared to one decimal place.
                Assert.Equal(-9.81f * 61 / 60, falling[1], 1);
            }
        }

        [Fact]
        public void AutoRotateAndMagicRotationTurnInLocalAndWorldSpace()
        {
            using (Launch launch = Demo())
            {
                string screen = launch.Run("wait 1");
                float[] world = Vec(screen, "Auto rotate World", "rot");
                // The world-space auto rotation is checked for an exact triple, and the magic
                // rotations must match the auto rotations in the same space.
                Assert.Equal(new[] { 0f, 91.5f, 30f }, world);
                Assert.NotEqual(world, Vec(screen, "Auto rotate Self", "rot"));
                Assert.Equal(world, Vec(screen, "Magic rotation World", "rot"));
                Assert.Equal(Vec(screen, "Auto rotate Self", "rot"), Vec(screen, "Magic rotation Local", "rot"));
            }
        }

        [Fact]
        public void MagicLoopReplaysItsEffectEveryLoopTimeLimitAndPlayEffectStartsAnotherLoop()
        {
            using (Launch launch = Demo())
            {
                // At 1.9 s a clone is listed; by 2.1 s one clone has been destroyed and another is
                // listed, so the effect has replayed.
                Assert.Contains("Magic effect(Clone)", Line(launch.Run("wait 1.9"), "Magic effect(Clone)"));
                string screen = launch.Run("wait 0.2");
                Assert.Contains("Magic effect(Clone)", Gone(screen));
                Assert.Contains("Magic effect(Clone)", Line(screen, "Magic effect(Clone)"));
                screen = launch.Run("click play effect");
                // "play effect" adds a second clone while the looping one is still alive.
                Assert.Equal(2, screen.Split('\n').Count(l => l.StartsWith("  Magic effect(Clone)")));
            }
        }

        [Fact]
        public void TheLightFadesToNothingAndItsObjectIsDestroyed()
        {
            using (Launch launch = Demo())
            {
                // The intensity is still 1.00 at 0.48 s, and the light's object is destroyed by
                // 1.03 s.
                Assert.Contains("intensity 1.00", launch.Run("wait 0.48"));
                Assert.Contains("Magic light", Gone(launch.Run("wait 0.55")));
            }
        }

        [Fact]
        public void ShurikenSystemsDieAndAreDestroyedOrDeactivatedThenTheChildlessParentGoes()
        {
            using (Launch launch = Demo())
            {
                // At 1.4 s both systems are still alive and the parent remains; by 2.6 s the
                // parent and the destroying system are on the "Destroyed:" line, while the other
                // system is only inactive.
                string screen = launch.Run("wait 1.4");
                Assert.Contains("active   ", Line(screen, "Shuriken (deactivate)"));
                Assert.Contains("particles 6", Line(screen, "Shuriken (destroy)"));
                Assert.DoesNotContain("Effects parent", Gone(screen));
                screen = launch.Run("wait 1.2");
                Assert.Contains("Effects parent, Shuriken (destroy)", Gone(screen));
                Assert.Contains("inactive ", Line(screen, "Shuriken (deactivate)"));
                Assert.DoesNotContain("Shuriken (deactivate)", Gone(screen));
            }
        }

        [Fact]
        public void ThreadFixReplaysItsSystemsWithChildrenAfterAFrame()
        {
            using (Launch launch = Demo())
            {
                // Both the system and its child show 10 particles at 1.5 s.
                string screen = launch.Run("wait 1.5");
                Assert.Contains("particles 10", Line(screen, "Thread fix"));
                Assert.Contains("particles 10", Line(screen, "Thread fix child"));
            }
        }

        [Fact]
        public void EffectsInTheGameTakeTheirFruitsColour()
        {
            using (Launch launch = new Launch(Launch.NewData()))
            {
                launch.Run("click play", "click level 1");
                Type fruitType = launch.Type("Fruit");
                Array map = (Array)fruitType.GetField("FruitMap").GetValue(null);
                object swipe = launch.Type("SwipeManiaScript").GetField("Instance").GetValue(null);
                // Colour ids start at 1, so id 1 reads FruiteColors[0].
                Array colours = (Array)swipe.GetType().GetField("FruiteColors").GetValue(swipe);
                Type system = launch.Type("UnityEngine.ParticleSystem");
                int tinted = 0;
                foreach (object fruit in map)
                {
                    object colour = colours.GetValue((int)fruitType.GetField("ColorId").GetValue(fruit) - 1);
                    // The generic GetComponentsInChildren(bool) is bound to the launch's own
                    // ParticleSystem type, with false passed as its argument.
                    Array systems = (Array)fruitType.GetMethod("GetComponentsInChildren", new[] { typeof(bool) }).MakeGenericMethod(system).Invoke(fruit, new object[] { false });
                    foreach (object particles in systems)
                    {
                        object gradient = system.GetField("startColor").GetValue(particles);
                        Assert.Equal(colour, gradient.GetType().GetField("color").GetValue(gradient));
                        tinted++;
                    }
                }
                // At least one system must have been checked, so the test cannot pass on an empty
                // map.
                Assert.True(tinted > 0);
            }
        }

        [Fact]
        public void MainGameStartGameLogsItsTaggedLine()
        {
            using (Launch launch = new Launch(Launch.NewData()))
            {
                // The GameObject and the component are made from this launch's types, because
                // types from the test's own context would not match them.
                object go = Activator.CreateInstance(launch.Type("UnityEngine.GameObject"), "MainGame");
                object game = go.GetType().GetMethod("AddComponent", new[] { typeof(Type) }).Invoke(go, new object[] { launch.Type("Selmezo.GameLayer.MainGame") });
                TextWriter error = Console.Error;
                StringWriter log = new StringWriter();
                // Only StartGame's output is captured, so the exact text compared is that one
                // line.
                Console.SetError(log);
                try
                {
                    game.GetType().GetMethod("StartGame").Invoke(game, null);
                }
                finally
                {
                    Console.SetError(error);
                }
                Assert.Equal("{Selmezo.GameLayer.MainGame}. Start game here.", log.ToString().Trim());
            }
        }

        [Fact]
        public void MyAppStateFollowsTheLifeCycleThePauseAndTheRateButton()
        {
            using (Launch launch = new Launch(Launch.NewData()))
            {
                Type app = launch.Type("Selmezo.App.MyApp");
                // Reads a static property of MyApp, public or not.
                Func<string, object> get = name => app.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
                // A first launch is active, forced active, first, and not rated.
                Assert.Equal(new object[] { true, true, true, false }, new[] { "IsActive", "IsActiveForce", "IsFirstLaunch", "IsRated" }.Select(get));
                Assert.Contains("IsStarted=True\nIsEnabled=True\nIsPaused=False", app.BaseType.GetProperty("Instance").GetValue(null).ToString());
                // Sends OnApplicationPause(true) as the platform would; IsActive stays true and
                // only IsActiveForce drops.
                launch.Type("UnityEngine.Host").GetMethod("Broadcast").Invoke(null, new object[] { "OnApplicationPause", new object[] { true } });
                Assert.Equal(new object[] { true, false }, new[] { "IsActive", "IsActiveForce" }.Select(get));
                launch.Run("click rate");
                Assert.Equal(true, get("IsRated"));
            }
        }
    }
}
