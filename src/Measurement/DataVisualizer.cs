/*
 * Keeps a single instance that drives the graphic updaters registered per MeasureConfig. Starting
 * a measurement launches one lowest-priority thread, which refreshes the updaters of all running
 * configs every 200 ms. Stopping ends that thread once no measurement is registered, then updates
 * the stopped config once more. All access to the updater map is serialised by locking it.
 * Registration and removal are queued to the thread pool, so they take effect later than the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garviza.Device;
using System.Threading;

namespace Garviza.Measurement
{
    /// <summary>
    /// Klasse zur grafischen Darstellung von Messwerten.
    /// </summary>
    public class DataVisualizer : DataHandler
    {
        private static DataVisualizer instance;

        private Thread updateT;
        private bool run;

        /// <summary>
        /// Maps each MeasureConfig to its updaters. The same map object is the lock for every
        /// change and for each GUI pass.
        /// </summary>
        private Dictionary<MeasureConfig, List<IGraphicUpdater>> updater;

        /// <summary>
        /// Singelton des DataVisualizer
        /// </summary>
        public static DataVisualizer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataVisualizer();
                }
                return instance;
            }
        }

        public Dictionary<MeasureConfig, List<IGraphicUpdater>> Updater
        {
            get { return updater; }
        }

        private DataVisualizer()
        {
            updater = new Dictionary<MeasureConfig, List<IGraphicUpdater>>();
        }

        /// <summary>
        /// Registriert einen IGraphicUpdater beim DataVisualizer.
        /// </summary>
        /// <param name="mc">Die Messkonfiguration zur Identifikation.</param>
        /// <param name="graphicUpdater">Der zu regristierende IGraphicUpdater.</param>
        public void addUpdater(MeasureConfig mc, IGraphicUpdater graphicUpdater)
        {
            // The change runs on a pool thread, so the caller does not wait for a GUI pass that
            // holds the lock. An updateGui call made right after this may not see the new updater
            // yet.
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (updater)
                {
                    if (!updater.ContainsKey(mc))
                    {
                        updater.Add(mc, new List<IGraphicUpdater>());
                    }
                    if (!updater[mc].Contains(graphicUpdater))
                    {
                        updater[mc].Add(graphicUpdater);
                    }
                }
            });
        }

        /// <summary>
        /// Löscht die Registrierung eines IGraphicUpdater's
        /// </summary>
        /// <param name="mc">Die Messkonfiguration zur Identifikation.</param>
        /// <param name="graphicUpdater">Der zu löschende IGraphicUpdater.</param>
        public void removeUpdater(MeasureConfig mc, IGraphicUpdater graphicUpdater)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (updater)
                {
                    if (updater.ContainsKey(mc))
                    {
                        if (updater[mc].Contains(graphicUpdater))
                        {
                            updater[mc].Remove(graphicUpdater);
                        }
                        if (updater[mc].Count == 0)
                        {
                            updater.Remove(mc);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Löscht die Registrierung aller IGraphicUpdater einer bestimmten Messconfig.
        /// </summary>
        /// <param name="mc">Die Messkonfiguration zur Identifikation.</param>
        public void removeUpdater(MeasureConfig mc)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                lock (updater)
                {
                    if (updater.ContainsKey(mc))
                    {
                        updater.Remove(mc);
                    }
                }
            });
        }

        protected override void startMeasure(MeasureConfig mc)
        {
            // One thread serves every measurement, so later starts find run already set and add
            // nothing.
            if (!run)
            {
                run = true;
                updateT = new Thread(updateGraphs);
                updateT.Priority = ThreadPriority.Lowest;
                updateT.Start();
            }
        }

        protected override void stopMeasure(MeasureConfig mc)
        {
            // unregisterMeasureConfig removes mc from regMeasuresConfigs before calling this, so a
            // count of 0 means no measurement remains and the thread is stopped.
            if (regMeasuresConfigs.Count == 0)
            {

                run = false;
                if (updateT != null)
                {
                    updateT.Abort();
                }
            }
            lock (updater)
            {
                // This final pass shows the stopped measurement's last state, because the loop
                // only updates configs that are still Running.
                updateGui(mc);
            }
        }

        /// <summary>
        /// Ruft die Updatefunktionen der IGraphicUpdater in einem eigenen Thread auf.
        /// </summary>
        private void updateGraphs()
        {
            while (run)
            {
                try
                {
                    lock (updater)
                    {
                        foreach (MeasureConfig mc in updater.Keys)
                        {
                            if (mc.Running)
                            {
                                updateGui(mc);
                            }
                        }
                    }
                    Thread.Sleep(200);
                }
                catch (ThreadAbortException)
                {
                    //ThreadAbortException catchen, damit der Thread sauber beendet wird
                }
            }
        }

        /// <summary>
        /// Updated alle IGraphicUpdater, die einer bestimmten Messconfig zugeordnet sind.
        /// </summary>
        /// <param name="mc">Die Messkonfiguration zur Identifikation.</param>
        public void updateGui(MeasureConfig mc)
        {
            if (updater.ContainsKey(mc))
            {
                DateTime start;
                int count = 0;
                TimeSpan maxRefresh = new TimeSpan(0, 0, 0, 0, 500);
                // The measure count is taken once and compared with each updater's AutoupdateUnitl
                // limit, so updaters stop updating once a measurement grows past their limit.
                count = mc.countMeasures();
                foreach (IGraphicUpdater gu in updater[mc])
                {
                    try
                    {
                        start = DateTime.Now;

                        if (count < gu.AutoupdateUnitl)
                        {
                            gu.update();
                            if (gu.Autorefresh)
                            {
                                // A redraw waits at least twice the smoothed refresh time and
                                // never less than 100 ms. For example, a RefreshTime of 80 ms
                                // allows at most one refresh every 160 ms.
                                if ((DateTime.Now - gu.LastRefresh).TotalMilliseconds > Math.Max(gu.RefreshTime.TotalMilliseconds * 2, 100))
                                {
                                    gu.refresh();
                                    gu.LastRefresh = DateTime.Now;
                                }
                            }
                        }
                        // RefreshTime is a running average that weights the newest duration 2:1.
                        // For example, an old value of 150 ms and a pass of 300 ms give (600 +
                        // 150) / 3 = 250 ms.
                        gu.RefreshTime = new TimeSpan(((DateTime.Now - start).Ticks * 2 + gu.RefreshTime.Ticks) / 3);
                        // Autorefresh is switched off once the average exceeds the larger of 500
                        // ms and half the measure interval. With a 2 s interval, that limit is 1
                        // s.
                        if (gu.RefreshTime.Ticks > Math.Max(maxRefresh.Ticks, mc.MeasureInterval.Ticks / 2))
                            gu.Autorefresh = false;

                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
