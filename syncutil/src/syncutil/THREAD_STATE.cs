/*
 * Thread states numbered from 0, so a default value reads THREAD_STATE_INITIAL.
 */
namespace syncutil
{
    public enum THREAD_STATE
    {
        THREAD_STATE_INITIAL,
        THREAD_STATE_IN_PROGRESS,
        THREAD_STATE_SCHEDULE_STOP,
        THREAD_STATE_STOPPED,
    };
}
