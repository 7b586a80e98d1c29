// Stand-in for the Xbox 360 member Thread.SetProcessorAffinity, which .NET does not have.
// It placed a thread on one hardware thread of the Xbox; on the desktop the operating system schedules threads, so it does nothing.
namespace System.Threading
{
    public static class ThreadProcessorAffinity
    {
        public static void SetProcessorAffinity(this Thread lThread, params int[] laProcessors)
        {
        }
    }
}
