using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FruitLink.Tests
{
    /// <summary>
    /// One launch of the program through its start, in a load context of its own, so that every
    /// static of the game and the engine stand-in starts fresh as in a new process.
    /// </summary>
    public sealed class Launch : IDisposable
    {
        static readonly string[] Isolated = { "FruitLink", "Stubs", "Aether.Physics2D" };

        readonly Context _context = new Context();
        readonly object _session;
        readonly MethodInfo _run;

        public Launch(string dataFolder, string scene = "game", int seed = 7)
        {
            Environment.SetEnvironmentVariable("FRUITLINK_DATA", dataFolder);
            Assembly engine = _context.LoadFromAssemblyName(new AssemblyName("Stubs"));
            engine.GetType("UnityEngine.Random").GetMethod("InitState").Invoke(null, new object[] { seed });
            Type session = _context.LoadFromAssemblyName(new AssemblyName("FruitLink")).GetType("FruitLink.Start.Session");
            _session = Activator.CreateInstance(session, scene);
            _run = session.GetMethod("Run");
        }

        /// <summary>A fresh data folder, as on a new device.</summary>
        public static string NewData()
        {
            string folder = Path.Combine(Path.GetTempPath(), "fruitlink-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Runs the commands one by one and returns what the last one printed.</summary>
        public string Run(params string[] commands)
        {
            string screen = "";
            foreach (string command in commands)
            {
                screen = (string)_run.Invoke(_session, new object[] { command });
            }
            return screen;
        }

        /// <summary>A type of this launch (game or engine stand-in), for test code that plays the outside world.</summary>
        public Type Type(string name)
        {
            foreach (Assembly assembly in _context.Assemblies)
            {
                Type type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            throw new ArgumentException("no type " + name);
        }

        public void Dispose()
        {
            Run("quit");
            _context.Unload();
        }

        sealed class Context : AssemblyLoadContext
        {
            public Context() : base(true)
            {
            }

            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return Array.IndexOf(Isolated, name.Name) >= 0 ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
