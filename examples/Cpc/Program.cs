// The DLL as the CPC program uses it: start, load a recipe, auto run, start live, check the in-material
// troughs, then print what the PPCs send until Enter.
using System;
using System.Threading;
using ObvoRo;

namespace Cpc
{
    class Program
    {
        /// <summary>
        /// Polls done every 100 ms on the calling thread and returns only once it yields true.
        /// There is no timeout, so Main stays here until the condition holds.
        /// </summary>
        static void Wait(string what, Func<bool> done)
        {
            Console.WriteLine("waiting: " + what);
            while (!done())
                Thread.Sleep(100);
        }

        static void Main(string[] args)
        {
            WelreLix lix = new WelreLix();
            lix.SetLogFileName("cpc.log");
            lix.OnRunOnce = side => Console.WriteLine("run once, side " + side);
            lix.Initial();
            int ppcs = lix.GetMaxPpcNumber();
            // Only the in-material link and the PPC with the highest index are checked; with 4
            // PPCs that is index 3.
            Wait("connections", () => lix.GetInMaterialIsConnect() && lix.GetPpcIsConnect(ppcs - 1));

            // The first command-line argument names the recipe; without one, Recipe1 is loaded.
            lix.SetLoadFile(args.Length > 0 ? args[0] : "Recipe1");
            Wait("recipe loaded", lix.CheckLoadFileOKFlagAllRespond);
            lix.SetAutoRun();
            Wait("auto run", lix.CheckAutoRunOKFlagAllRespond);
            lix.SetStartLive(1, 0);
            lix.SetStartLive(1, 1);
            // The wait needs both argument pairs used in the calls above, (1, 0) and (1, 1), to
            // respond.
            Wait("live of piece 1", () => lix.CheckStartLiveOKFlagAllRespond(1, 0) && lix.CheckStartLiveOKFlagAllRespond(1, 1));
            lix.SetStartInMaterialCheck(WelreLix.InMaterialDataMode.LowPosition);
            Wait("in-material check", lix.ReadStartInMaterialCheckFlag);
            var troughs = lix.GetInMaterialDataResult();
            for (int i = 0; troughs != null && i < troughs.Count; i++)
                Console.WriteLine("trough " + i + ": " + (troughs[i].HaveMaterial ? "material" : "empty"));

            Console.WriteLine("Enter ends");
            // ReadLine runs on its own thread so the loop below keeps polling. Pressing Enter ends
            // that thread, and with it the loop.
            Thread enter = new Thread(() => Console.ReadLine());
            enter.Start();
            // The text in now is never empty, so the first snapshot always prints. Later snapshots
            // print only when a value has changed, and the assignment inside WriteLine updates
            // last.
            string last = "";
            while (enter.IsAlive)
            {
                string now = "";
                for (int side = 0; side < 2; side++)
                    now += "side " + side + ": scan " + lix.GetMotionScanNumber(side) + ", table " + lix.GetMotionTable_Start(side)
                        + " to " + lix.GetMotionTable_End(side) + ", z " + lix.GetMontionZHeight(side) + "\n";
                now += "results of pieces 1-4:";
                for (int piece = 1; piece <= 4; piece++)
                    now += " " + lix.GetInspectResult(piece);
                now += "\ndefects:";
                for (int i = 0; i < ppcs; i++)
                    now += " " + lix.GetPpcDefectNum(i);
                now += ", sum " + lix.GetSumDefectNum();
                if (now != last)
                    Console.WriteLine(last = now);
                Thread.Sleep(200);
            }
        }
    }
}
