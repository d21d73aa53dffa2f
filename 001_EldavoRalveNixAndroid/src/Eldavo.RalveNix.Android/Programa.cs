using System;
using Xamarin.Forms.Platform.ConsoleScreen;

namespace Eldavo.RalveNix.Droid
{
    // What Android does: starts the launcher activity, then shows its pages (here on the console) until it is closed.
    public static class Programa
    {
        public static void Main()
        {
            var activity = new MainActivity();
            activity.Launch();
            var screen = new Screen();
            screen.Run(Console.In, Console.Out);
            if (!activity.IsFinishing) activity.Finish();
            screen.RunUntilIdle();
        }
    }
}
