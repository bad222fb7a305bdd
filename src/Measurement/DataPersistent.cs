using System;
using System.Collections.Generic;
using System.Linq;

namespace Garviza.Measurement
{
    /// <summary>
    /// Klasse, welche die IMeasurePersistent Objekte managed.
    /// </summary>
    public class DataPersistent : DataHandler
    {
        private static DataPersistent instance;

        /// <summary>
        /// Savers per config; changes take effect immediately, unlike DataVisualizer, which queues
        /// them.
        /// </summary>
        private Dictionary<MeasureConfig, List<IMeasurePersistent>> saver;

        /// <summary>
        /// Singelton des DataPersistent, das Objekt dieser Klasse, welches von überall aus der Anwendung über DataPersistent.Instance aufgerufen werden kann.
        /// </summary>
        public static DataPersistent Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataPersistent();
                }
                return instance;
            }
        }

        private DataPersistent()
        {
            saver = new Dictionary<MeasureConfig, List<IMeasurePersistent>>();
        }

        /// <summary>
        /// Fügt einen Speicher für ein  MeasureConfig-Objekt hinzu.
        /// </summary>
        /// <param name="mc">MeasureConfig, das gespeichert wird.</param>
        /// <param name="measureSaver">Ein Objekt, dass das Interface IMeasurePersistent implementiert und zum Speichern verwendet wird.</param>
        public void addSaver(MeasureConfig mc, IMeasurePersistent measureSaver)
        {
            // A saver already listed for the config is not added twice.
            if (!saver.ContainsKey(mc))
            {
                saver.Add(mc, new List<IMeasurePersistent>());
            }
            if (!saver[mc].Contains(measureSaver))
            {
                saver[mc].Add(measureSaver);
            }
        }

        /// <summary>
        /// Entfernt einen Speicher für ein  MeasureConfig-Objekt.
        /// </summary>
        /// <param name="mc">MeasureConfig, dessen Speicher entfernt wird.</param>
        /// <param name="measureSaver">Das Speicherobjekt das Entfernet wird.</param>
        public void removeSaver(MeasureConfig mc, IMeasurePersistent measureSaver)
        {
            if (saver.ContainsKey(mc))
            {
                if (saver[mc].Contains(measureSaver))
                {
                    saver[mc].Remove(measureSaver);
                }
                // A config with no savers left is removed, so startMeasure and stopMeasure skip
                // it.
                if (saver[mc].Count == 0)
                {
                    saver.Remove(mc);
                }
            }

        }

        /// <summary>
        /// Entfernt alle Speicherobjekte für ein MeasureConfig-Objekt.
        /// </summary>
        /// <param name="mc">MeasureConfig, dessen Speicher alle gelöscht werden.</param>
        public void removeSaver(MeasureConfig mc)
        {
            if (saver.ContainsKey(mc))
            {
                saver.Remove(mc);
            }
        }

        /// <summary>
        /// For CcsMeasurePersistent this opens the file and starts a pool thread only when
        /// EnableSaving is set.
        /// </summary>
        protected override void startMeasure(MeasureConfig mc)
        {
            if (saver.ContainsKey(mc))
            {
                foreach (IMeasurePersistent ipmp in saver[mc])
                {
                    ipmp.StartAutoSave();
                }
            }
            
        }

        /// <summary>
        /// Only signals the savers; each writes its last readings and closes its file on its own
        /// thread, so files may still be open when this returns.
        /// </summary>
        protected override void stopMeasure(MeasureConfig mc)
        {
            if (saver.ContainsKey(mc))
            {
                foreach (IMeasurePersistent ipmp in saver[mc])
                {
                    ipmp.EndAutoSave();
                }
            }
        }
    }
}
