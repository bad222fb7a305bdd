/*
 * Keeps, for each running measure config, the measuring threads that read its lines, one thread
 * per distinct line. The base class calls startMeasure and stopMeasure (not shown here).
 * startMeasure opens each line once and only then starts the threads. stopMeasure signals every
 * thread, waits briefly for each to stop and aborts any that have not, then closes each thread's
 * line. The measureThreads dictionary ties each config to its threads, from start until stop
 * removes the entry.
 */
using Garviza.Communication;
using Garviza.Device;
using Garviza.Util;
using System.Collections.Generic;
using System.Threading;
using System;

 namespace Garviza.Measurement{
    public class DataCollector : DataHandler {
        /// <summary>
        /// Created on first access to Instance and reused after that.
        /// </summary>
        private static DataCollector instance;
        /// <summary>
        /// Holds an entry only between startMeasure and stopMeasure for a config; stopMeasure's
        /// finally always removes it.
        /// </summary>
        private Dictionary<MeasureConfig, List<MeasureThread>> measureThreads;

        public static DataCollector Instance{
            get {
                if (instance == null) {
                    instance = new DataCollector();
                }
                return instance;
            }
        }

        public int LockingMeasures {
            get {
                int l = 0;
                // regMeasuresConfigs comes from the base class; the count is taken under its lock
                // so the list cannot change while it is walked.
                lock (regMeasuresConfigs) {
                    foreach (MeasureConfig c in regMeasuresConfigs) {
                        if (c.LockingMeasure) {
                            l++;
                        }
                    }
                }
                return l;
            }
        }
                       
        private DataCollector(){
            measureThreads = new Dictionary<MeasureConfig, List<MeasureThread>>();
		}

        /// <summary>
        /// One thread is created per distinct line name, and each line is opened once. Threads
        /// start only after all lines are open, so an exception while opening leaves no thread
        /// running, and the lines opened so far are closed again.
        /// </summary>
        protected override void startMeasure(MeasureConfig mc) {
            // Threads are collected here and started only after every line has opened.
            List<MeasureThread> threads = new List<MeasureThread>();
            List<String> lineNames = new List<string>();
            try {
                foreach (IConnection c in mc.Connections) {
                    // Several connections can share one line, so the name decides whether a line
                    // has already been opened for this config.
                    if (lineNames.IndexOf(c.Connection.Name) < 0) {
                        lineNames.Add(c.Connection.Name);
                        c.Connection.open(mc);
                        MeasureThread mt = new MeasureThread(mc, c.Connection);
                        threads.Add(mt);
                    }
                }
                // The entry starts empty and is filled as each thread starts. A config already in
                // the dictionary makes Add throw, which leads to the catch path and closes the
                // lines opened for this call.
                measureThreads.Add(mc, new List<MeasureThread>());
            } catch (Exception) {
                // Each line named so far was opened (or tried) once for this call.
                foreach (IConnection c in mc.Connections) {
                    if (lineNames.Remove(c.Connection.Name)) {
                        c.Connection.close(mc);
                    }
                }
                throw;
            }
            foreach(MeasureThread mt in threads){
                mt.startMeasure();
                measureThreads[mc].Add(mt);

            }
        }

        protected override void stopMeasure(MeasureConfig mc) {
        try {


                // Counts the 15 ms waits for the thread being checked.
                int i = 0;
                // Every thread is told to stop first, so they all wind down together before any
                // single wait starts.
                foreach (MeasureThread mt in measureThreads[mc]) {
                    mt.stopMeasure();
                }
                foreach(MeasureThread mt in measureThreads[mc]) {
                    i = 0;
                    // The wait is bounded by twice the connection count. With 3 connections, i
                    // runs from 0 to 6, giving at most 7 sleeps, about 105 ms per thread.
                    while (mt.state != ThreadState.Stopped && i <= mc.Connections.Count * 2) {
                        Thread.Sleep(15);
                        i++;
                    }
                    if(mt.state != ThreadState.Stopped){
                        mt.AbortMeasure();
                    }
                }

                // Lines are closed only after every thread has stopped or been aborted, so no
                // thread is still reading a closed line.
                foreach (MeasureThread mt in measureThreads[mc]) {
                    mt.Com.close(mc);
                }
                measureThreads[mc].Clear();
            }catch(KeyNotFoundException){
                
            }finally {
            // A config that has no entry raises KeyNotFoundException above, which is ignored; in
            // both cases the entry is gone afterwards.
            measureThreads.Remove(mc);
            }
        }

        
    }
}
