/*
 * Builds, in its constructor, one object for each demo component, each with what that component
 * reads. Every object made through Add is recorded in _objects. Named buttons drive the camera
 * rotation, the looping-system manager and the magic effect. Print renders the scene as text. It
 * first adds any object found at print time that is not yet recorded. It then lists each live
 * object with its active state, transform, particle count and light intensity. Objects that are
 * gone are grouped by name on a last line.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BrateLor.Demos;
using BrateLor.Demos.ParticlePlayground;
using BrateLor.ParticleSystems.Demos;
using MagicArsenal;
using UnityEngine;

namespace FruitLink.Start
{
    /// <summary>
    /// The effects demo scene: one object for each demo script, with what it needs (particle
    /// systems, a light, the main camera on a rig that turns round a centre, children).
    /// </summary>
    public class EffectsScene : Scene
    {
        /// <summary>
        /// Entries stay after their object is destroyed, which is how Print can still name the
        /// destroyed ones.
        /// </summary>
        readonly List<GameObject> _objects = new List<GameObject>();
        /// <summary>
        /// Print reads this manager to find the active prefab and its particle count.
        /// </summary>
        readonly LoopingParticleSystemsManager _looping;

        public EffectsScene()
        {
            Transform center = Add("Rotation center", null).transform;
            GameObject rig = Add("Camera rig", null);
            rig.transform.position = new Vector3(0, 0, -10);
            rig.AddComponent<CFX_Demo_RotateCamera>().rotationCenter = center;
            // The main camera is a child of the rig, so the rig's CFX_Demo_RotateCamera turning
            // round the centre carries the camera with it. The side camera, at x 10, turns round
            // the same centre on its own.
            GameObject camera = Add("Main Camera", rig.transform);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<MouseRotateCamera>();
            GameObject side = Add("Side camera", null);
            side.transform.position = new Vector3(10, 0, 0);
            side.AddComponent<Camera>();
            side.AddComponent<CFX_Demo_RotateCamera>().rotationCenter = center;
            // rotating is set through the class, so one button switches the rig and the side
            // camera together.
            Button("rotate on", null, () => CFX_Demo_RotateCamera.rotating = true);
            Button("rotate off", null, () => CFX_Demo_RotateCamera.rotating = false);

            GameObject manager = Add("Looping systems", null);
            _looping = manager.AddComponent<LoopingParticleSystemsManager>();
            _looping.particlePrefabs = new List<LoopingParticleSystem>();
            // Three systems emitting 10, 20 and 30 per second (10 * i for i = 1 to 3), each made
            // with active false under the manager.
            for (int i = 1; i <= 3; i++)
            {
                GameObject system = Add("Looping system " + i, manager.transform, false);
                system.AddComponent<ParticleSystem>().emissionRate = 10 * i;
                // Print takes the first of these whose object is active as the current one. It
                // prints an empty name if none is active.
                _looping.particlePrefabs.Add(system.AddComponent<LoopingParticleSystem>());
            }
            Button("next", manager, _looping.Next);
            Button("previous", manager, _looping.Previous);

            Add("Mouse follow", null).AddComponent<MouseFollow>();
            Add("Billboard", null).AddComponent<BillboardCameraPlaneUVFX>();
            Add("Random dir", null).AddComponent<CFX_Demo_RandomDir>();
            Add("Random translate", null).AddComponent<CFX_Demo_RandomDirectionTranslate>();
            Add("Random translate (gravity)", null).AddComponent<CFX_Demo_RandomDirectionTranslate>().gravity = true;
            // One object per space, each turning 90 degrees about y. The 30-degree z tilt from
            // Tilted makes the local y axis differ from the world one, so Self and World can be
            // told apart.
            foreach (Space space in new[] { Space.Self, Space.World })
            {
                CFX_AutoRotate rotate = Tilted("Auto rotate " + space).AddComponent<CFX_AutoRotate>();
                rotate.rotation = new Vector3(0, 90, 0);
                rotate.space = space;
            }
            foreach (MagicRotation.spaceEnum space in new[] { MagicRotation.spaceEnum.Local, MagicRotation.spaceEnum.World })
            {
                MagicRotation rotate = Tilted("Magic rotation " + space).AddComponent<MagicRotation>();
                rotate.rotateVector = new Vector3(0, 90, 0);
                rotate.rotateSpace = space;
            }

            // The effect is made through Host.Prefab, not Add, and only the MagicLoopScript's play
            // button uses it.
            GameObject effect = Host.Prefab("Magic effect");
            effect.AddComponent<ParticleSystem>();
            MagicLoopScript loop = Add("Magic loop", null).AddComponent<MagicLoopScript>();
            loop.chosenEffect = effect;
            Button("play effect", loop.gameObject, loop.PlayEffect);
            GameObject light = Add("Magic light", null);
            light.AddComponent<Light>().intensity = 2;
            // Print shows the intensity to two decimals, so a change to the starting 2 shows on
            // each print.
            light.AddComponent<MagicLightFade>().life = 1;

            // The destroy one-shot sits under a parent that carries
            // CFX_AutodestructWhenNoChildren. The deactivate one stands alone with OnlyDeactivate
            // set.
            GameObject parent = Add("Effects parent", null);
            parent.AddComponent<CFX_AutodestructWhenNoChildren>();
            Shuriken("Shuriken (destroy)", parent.transform);
            Shuriken("Shuriken (deactivate)", null).OnlyDeactivate = true;
            GameObject fix = Add("Thread fix", null);
            GameObject fixChild = Add("Thread fix child", fix.transform);
            // Both the parent and its child get a system with playOnAwake off before
            // CFX_ShurikenThreadFix goes on the parent.
            fix.AddComponent<ParticleSystem>().playOnAwake = false;
            fixChild.AddComponent<ParticleSystem>().playOnAwake = false;
            fix.AddComponent<CFX_ShurikenThreadFix>();
        }

        /// <summary>
        /// Each object of the scene is made through here, so it lands in _objects. active defaults
        /// to true.
        /// </summary>
        GameObject Add(string name, Transform parent, bool active = true)
        {
            GameObject go = Node(name, parent, active);
            _objects.Add(go);
            return go;
        }

        /// <summary>
        /// A 30-degree tilt about z, so the local and world axes differ for the rotation demos.
        /// </summary>
        GameObject Tilted(string name)
        {
            GameObject go = Add(name, null);
            go.transform.eulerAngles = new Vector3(0, 0, 30);
            return go;
        }

        /// <summary>A one-shot system: emits for a second, its particles live a second more.</summary>
        CFX_AutoDestructShuriken Shuriken(string name, Transform parent)
        {
            GameObject go = Add(name, parent);
            ParticleSystem particles = go.AddComponent<ParticleSystem>();
            particles.loop = false;
            particles.duration = 1;
            return go.AddComponent<CFX_AutoDestructShuriken>();
        }

        public override void Print(StringBuilder screen)
        {
            // Any object that exists now but was not built here is added once, so it is listed on
            // this and later prints even after it is destroyed.
            foreach (Transform t in Object.FindObjectsOfType<Transform>())
            {
                if (!_objects.Contains(t.gameObject))
                {
                    _objects.Add(t.gameObject);
                }
            }
            // With no active prefab, current is null, and ?. makes the name print as empty.
            LoopingParticleSystem current = _looping.particlePrefabs.FirstOrDefault(p => p.gameObject.activeSelf);
            screen.AppendLine("Effects demo: " + current?.name + " of 3, particles " + _looping.GetParticleCount() +
                              "; camera rotation " + (CFX_Demo_RotateCamera.rotating ? "on" : "off") +
                              "   [next] [previous] [play effect] [rotate on] [rotate off]");
            // Destroyed objects compare equal to null, so they are skipped here and counted on the
            // Destroyed line.
            foreach (GameObject go in _objects.Where(o => o != null))
            {
                Transform t = go.transform;
                // The name is padded to 28 columns, then a 9-character state ('active   ' or
                // 'inactive '), so the transform fields line up.
                StringBuilder line = new StringBuilder("  " + go.name.PadRight(28) + (go.activeSelf ? "active   " : "inactive ") +
                                                       "pos " + t.position + " rot " + t.eulerAngles + " scale " + t.localScale);
                ParticleSystem particles = go.GetComponent<ParticleSystem>();
                if (particles != null)
                {
                    line.Append(" particles " + particles.particleCount + (particles.enableEmission ? "" : " (emission off)"));
                }
                Light light = go.GetComponent<Light>();
                if (light != null)
                {
                    line.Append(" intensity " + light.intensity.ToString("0.00"));
                }
                screen.AppendLine(line.ToString());
            }
            // Destroyed entries are grouped by name, with a count when there is more than one. Two
            // gone named 'Shuriken (destroy)' read 'Shuriken (destroy) x2'.
            IEnumerable<string> gone = _objects.Where(o => o == null).GroupBy(o => o.name).Select(g => g.Key + (g.Count() > 1 ? " x" + g.Count() : ""));
            screen.AppendLine("Destroyed: " + string.Join(", ", gone));
        }
    }
}
