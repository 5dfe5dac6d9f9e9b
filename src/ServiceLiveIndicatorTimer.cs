/*
 * Counts the service's Live tag up by one on each tick of a System.Timers timer, which keeps
 * repeating, so the count shows the service still runs. Ticks begin at RefleshStart and stop at
 * RefleshStop.
 */
using System;
using System.Timers;

namespace EgMDiag
{
    /// <summary>
    /// 生存監視の定周期処理: SERVICE.[ service name ].Live を周期毎に1加算します。
    /// </summary>
    public class ServiceLiveIndicatorTimer
    {
        private EdgeService service;
        private Timer timer;

        /// <param name="_service">Live タグを持つサービス</param>
        /// <param name="interval">周期(ms)</param>
        public ServiceLiveIndicatorTimer(EdgeService _service, double interval)
        {
            service = _service;
            timer = new Timer(interval);
            // Elapsed runs on a pool thread, and the cast needs Live to hold a boxed UInt32.
            timer.Elapsed += (sender, e) => service.ServiceIndLive.Value = (UInt32)service.ServiceIndLive.Value + 1;
        }

        public void RefleshStart()
        {
            timer.Start();
        }

        public void RefleshStop()
        {
            timer.Stop();
        }
    }
}
