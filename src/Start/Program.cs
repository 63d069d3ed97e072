using System;

namespace FruitLink.Start
{
    /// <summary>
    /// The start: does the host's part. `dotnet run --project src` plays the game,
    /// `dotnet run --project src -- effects` the effects demo; commands come one a line on
    /// standard input (help lists them) and the screen is printed after each.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Session session = new Session(args.Length > 0 ? args[0] : "game");
            Console.Write(session.Run("show"));
            string line;
            while (!session.Ended && (line = Console.ReadLine()) != null)
            {
                Console.Write(session.Run(line));
            }
            if (!session.Ended)
            {
                session.Run("quit");
            }
        }
    }
}
