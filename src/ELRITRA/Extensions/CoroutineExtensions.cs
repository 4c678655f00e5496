using UnityEngine;

namespace ELRITRA.Extensions
{
    public static class CoroutineExtensions
    {
        /// <summary>
        /// Waits the seconds in scaled time, so it stretches with Time.timeScale and halts while paused.
        /// </summary>
        public static WaitForSeconds GetScaledYield(this float seconds)
        {
            return new WaitForSeconds(seconds);
        }

        /// <summary>
        /// Waits the seconds in unscaled time, whatever Time.timeScale is.
        /// </summary>
        public static WaitForSecondsRealtime GetUnscaledYield(this float seconds)
        {
            return new WaitForSecondsRealtime(seconds);
        }
    }
}
