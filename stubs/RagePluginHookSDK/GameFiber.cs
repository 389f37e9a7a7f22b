// Stand-in for RAGE Plugin Hook's GameFiber: cooperative fibers, each a background thread
// that runs only on the turn Game.Tick hands it, so one fiber runs at a time.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Rage
{
    public class GameFiber
    {
        private static readonly List<GameFiber> fibers = new List<GameFiber>();
        [ThreadStatic] private static GameFiber current;

        private readonly Thread thread;
        private readonly SemaphoreSlim turn = new SemaphoreSlim(0);
        private readonly SemaphoreSlim back = new SemaphoreSlim(0);
        private long wakeAt;
        private bool aborted;
        private bool ended;

        private class FiberAborted : Exception
        {
        }

        public GameFiber(ThreadStart start)
        {
            // Each fiber is a background thread here, run in turns; RAGE Plugin Hook runs its
            // fibers on the game's thread.
            thread = new Thread(() => Run(start)) { IsBackground = true };
        }

        public static GameFiber StartNew(ThreadStart start)
        {
            GameFiber fiber = new GameFiber(start);
            fiber.Start();
            return fiber;
        }

        public void Start()
        {
            fibers.Add(this);
            thread.Start();
        }

        public void Abort()
        {
            aborted = true;
            if (current == this) throw new FiberAborted();
        }

        public static void Yield() => Pause(Game.Time + 1);

        public static void Sleep(int milliseconds) => Pause(Game.Time + Math.Max(milliseconds, 1));

        public static void Hibernate() => Pause(long.MaxValue);

        private void Run(ThreadStart start)
        {
            current = this;
            turn.Wait();
            try
            {
                if (!aborted) start();
            }
            catch (FiberAborted)
            {
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                Console.WriteLine("Exception in a fiber: " + (e.InnerException ?? e));
            }
            ended = true;
            back.Release();
        }

        private static void Pause(long until)
        {
            GameFiber fiber = current;
            fiber.wakeAt = until;
            fiber.back.Release();
            fiber.turn.Wait();
            if (fiber.aborted) throw new FiberAborted();
        }

        // Gives a turn to each fiber that is due (an aborted one gets a last turn to unwind).
        internal static void RunDue()
        {
            foreach (GameFiber fiber in fibers.ToArray())
            {
                if (fiber.aborted || fiber.wakeAt <= Game.Time)
                {
                    fiber.turn.Release();
                    fiber.back.Wait();
                }
            }
            fibers.RemoveAll(f => f.ended);
        }
    }
}
