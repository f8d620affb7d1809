using System;

namespace Trg0314
{
    /// <summary>
    /// Start of the TRG0314 emulator server: Trg0314Emulator.exe [ip [commandPort dataPort landaliaPort]].
    /// Runs until Enter or end of input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var settings = Properties.Settings.Default;
            // Arguments are positional, so a port can only be given together with those before it.
            // Non-numeric ports make int.Parse throw.
            var emulator = new TRG0314Emulator(
                args.Length > 0 ? args[0] : "127.0.0.1",
                int.Parse(args.Length > 1 ? args[1] : settings.TRG0314CmdPort),
                int.Parse(args.Length > 2 ? args[2] : settings.TRG0314DataPort),
                int.Parse(args.Length > 3 ? args[3] : settings.TRG0314LandaliaPort));
            emulator.Start();
            Console.WriteLine("TRG0314 emulator running; Enter or end of input stops it");
            // Returns on Enter, or with null at end of input.
            Console.ReadLine();
            emulator.Stop();
        }
    }
}
