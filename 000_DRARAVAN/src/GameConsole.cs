using System;
using DRARAVAN.Drawing.UI.Controls;

namespace DRARAVAN
{
    /// <summary>
    /// The game's message log: lines are echoed on standard output and shown by the console
    /// control that has grabbed the console.
    /// </summary>
    public static class GameConsole
    {
        internal static ConsoleControl Display;

        public static void WriteLine(string line)
        {
            Console.WriteLine(line);
            ConsoleControl display = Display;
            if (display != null)
            {
                display.AddLine(line);
            }
        }
    }
}
