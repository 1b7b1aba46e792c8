/*
 * Shared contract for scheduling a delayed notification, implemented by AlarmSeter.
 */
namespace CalmeTro.ServicesDep
{
    public interface ITimerService
    {
        void RunTimer(int Id, long TimeToSet, string Title, string Message);
    }

}
