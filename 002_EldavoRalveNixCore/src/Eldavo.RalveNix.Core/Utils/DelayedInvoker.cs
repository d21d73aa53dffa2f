/*
 * Waits asynchronously for the given milliseconds and then runs the action; an exception from the
 * action surfaces through the returned task.
 */
using System;
using System.Threading.Tasks;

namespace Eldavo.RalveNix.Core.Utils
{

    public class DelayedInvoker
    {
        public virtual async Task InvokeWithDelay(Action action, int millisecondsDelay)
        {
            await Task.Delay(millisecondsDelay);
            action();
        }
    }
}
