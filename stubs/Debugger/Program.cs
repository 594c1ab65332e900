// Stand-in for the external debugger of the viewer's browser, the program that Developer Tools
// starts from debugger/Debugger.exe under the working directory; it is not part of this code.
// It says what it is and waits for Enter, so its window stays readable.
using System;

namespace Debugger
{
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("This program stands in for the external debugger of the viewer's browser.");
            Console.ReadLine();
        }
    }
}
