using System;
using System.Linq;
using System.Threading;
using Garviza.Device;
using Garviza.Measurement;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Job 6 (issue 10): measure two channels of a found transmitter, shown through DataVisualizer.
    /// </summary>
    public class MeasureTests
    {
        /// <summary>
        /// Started, a few intervals, stopped: every value is the stand-in's, each channel ends
        /// with the closing NaN, and the registered updater was updated.
        /// </summary>
        [Fact]
        public void MeasuresUntilStoppedAndUpdatesTheView()
        {
            using (var sim = new Sim("ts30.txt"))
            {
                Transmitter t = sim.Find(1);
                MeasureConfig mc = Measurements.Run(t, "P1", "T", null);
                var view = new CountingUpdater();
                DataVisualizer.Instance.addUpdater(mc, view);
                try
                {
                    Measurements.StartAndStop(mc);
                    foreach (IConnection c in mc.Connections)
                    {
                        double expected = Math.Round(sim.Bus.Find(1).Measure((byte)c.Number), 7);
                        Assert.All(mc.Data[c].Take(mc.Data[c].Count - 1), d => Assert.Equal(expected, d.Value));
                        Assert.True(double.IsNaN(mc.Data[c].Last().Value));
                    }
                    Assert.True(view.Updates > 0);
                }
                finally
                {
                    DataVisualizer.Instance.removeUpdater(mc);
                }
            }
        }

        /// <summary>
        /// A config registered twice leaves its line open no longer than its measurement.
        /// </summary>
        [Fact]
        public void ClosesTheLineOfAConfigRegisteredTwice()
        {
            using (var sim = new Sim("ts30.txt"))
            {
                Transmitter t = sim.Find(1);
                MeasureConfig mc = Measurements.Run(t, "P1", "T", null);
                DataCollector.Instance.registerMeasureConfig(mc);
                Assert.Throws<ArgumentException>(() => DataCollector.Instance.registerMeasureConfig(mc));
                DataCollector.Instance.unregisterMeasureConfig(mc);
                DataCollector.Instance.unregisterMeasureConfig(mc);
                Assert.False(t.GarvizaCom.Com.IsOpen);
            }
        }

        /// <summary>
        /// A run over a channel taken out of this config is merged with its values.
        /// </summary>
        [Fact]
        public void MergesARunOverARemovedChannel()
        {
            PChannel p = new PChannel(new Transmitter());
            MeasureConfig mc = new MeasureConfig(), other = new MeasureConfig();
            mc.addChannel(p);
            mc.removeChannel(p);
            other.addChannel(p);
            other.Data[p].Add(new MeasureData(DateTime.Now, 1.5));
            mc.addMeasureConfig(other);
            Assert.Equal(new IConnection[] { p }, mc.Connections);
            Assert.Equal(new[] { 1.5 }, mc.Data[p].Where(d => !double.IsNaN(d.Value)).Select(d => d.Value));
        }

        private class CountingUpdater : IGraphicUpdater
        {
            public int Updates;

            public long AutoupdateUnitl => long.MaxValue;

            public bool Autorefresh { get; set; }

            public DateTime LastRefresh { get; set; }

            public TimeSpan RefreshTime { get; set; }

            public void update()
            {
                Interlocked.Increment(ref this.Updates);
            }

            public void refresh()
            {
            }

            public void clear()
            {
            }
        }
    }

    /// <summary>
    /// A measurement of some channels at 50 ms, run as the window runs it.
    /// </summary>
    internal static class Measurements
    {
        /// <summary>
        /// A config over the named channels; with a path it auto-saves there.
        /// </summary>
        public static MeasureConfig Run(Transmitter t, string first, string second, string savePath)
        {
            MeasureConfig mc = new MeasureConfig();
            mc.addChannel(t.Channels[first]);
            mc.addChannel(t.Channels[second]);
            mc.MeasureInterval = TimeSpan.FromMilliseconds(50);
            if (savePath != null)
            {
                mc.Settings.Set("SavePath", savePath);
                mc.Settings.Set("EnableSaving", true);
                DataPersistent.Instance.addSaver(mc, new CcsMeasurePersistent(mc));
            }
            return mc;
        }

        /// <summary>
        /// Starts, waits for three values per channel, stops and waits until the run has ended
        /// (not running, closing NaN written).
        /// </summary>
        public static void StartAndStop(MeasureConfig mc)
        {
            mc.startMeasure();
            Until(() => mc.Connections.All(c => mc.Data[c].Count >= 3));
            mc.stopMeasure();
            Until(() => !mc.Running && mc.Connections.All(c => double.IsNaN(mc.Data[c][mc.Data[c].Count - 1].Value)));
        }

        /// <summary>
        /// Polls the condition for up to 5 s.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            DateTime deadline = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < deadline)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition(), "not reached within 5 s");
        }
    }
}
