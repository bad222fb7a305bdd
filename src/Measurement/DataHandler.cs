using System.Collections.Generic;

namespace Garviza.Measurement
{
    /// <summary>
    /// Base of DataCollector, DataVisualizer and DataPersistent: the config list is updated
    /// first, then startMeasure or stopMeasure runs outside the lock.
    /// </summary>
    public abstract class DataHandler
    {
        protected List<MeasureConfig> regMeasuresConfigs;

        public DataHandler()
        {
            regMeasuresConfigs = new List<MeasureConfig>();
        }

        /// <summary>
        /// Fügt ein MeasureConfig-Objekt der Liste der an DataVisualizer registrierten Messungen hinzu.
        /// </summary>
        /// <param name="mc">Die zu registrierende Messungkonfiguration.</param>
        public void registerMeasureConfig(MeasureConfig mc)
        {
            lock (regMeasuresConfigs)
            {
                regMeasuresConfigs.Add(mc);
            }
            startMeasure(mc);
        }

        /// <summary>
        /// Entfernt ein MeasureConfig-Objekt aus der Liste der an DataVisualizer registrierten Messungen.
        /// </summary>
        /// <param name="mc">Die zu entfernende Messungkonfiguration.</param>
        public void unregisterMeasureConfig(MeasureConfig mc)
        {
            lock (regMeasuresConfigs)
            {
                regMeasuresConfigs.Remove(mc);
            }
            // Removed before stopMeasure, so DataVisualizer sees the remaining count and stops its
            // thread when this was the last config.
            stopMeasure(mc);
        }

        /// <summary>
        /// Entfernt alle MeasureConfig-Objekte aus der Liste der an DataVisualizer registrierten Messungen.
        /// </summary>
        public void unregisterAllMeasureConfigs()
        {
            MeasureConfig[] all;
            lock (regMeasuresConfigs)
            {
                all = regMeasuresConfigs.ToArray();
            }
            foreach (MeasureConfig mc in all)
            {
                stopMeasure(mc);
            }
            lock (regMeasuresConfigs)
            {
                regMeasuresConfigs.Clear();
            }
        }
        protected abstract void startMeasure(MeasureConfig mc);

        protected abstract void stopMeasure(MeasureConfig mc);
        
    }
}
