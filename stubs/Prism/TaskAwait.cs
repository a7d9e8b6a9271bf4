// Stand-in for Prism.Core's Task.Await() extension: starts watching the task and returns; a failure is swallowed.
using System;

namespace System.Threading.Tasks
{
    public static class PrismTaskAwait
    {
        public static async void Await(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception)
            {
            }
        }
    }
}
