/*
 * Contract for timed updates that report UpdateType flags and save current time.
 */
namespace ValnoDor
{
    public interface IUpdateable
    {
        UpdateType PerformUpdate(float dt, float multiplier);

        void SaveCurrentTime();
    }
}
