/*
 * Offers a timing API in which every member has an empty body or returns a fresh default value.
 * The Timer methods do nothing, and the static methods ignore their id and label arguments.
 */
using UnityEngine;
using System;

public class TimingUtil {

    public class Timer {

        public Timer() {
        }

        public void StartTiming() {

        }


        public void AddTiming(string label) {

        }

        public void PrintSummary() {

        }

        public void Finish(string lastLabel, bool print = true) {

        }
    }

    /// <summary>
    /// Each call builds a new Timer, so two calls with the same id share no state, and both
    /// duration queries return a zero TimeSpan.
    /// </summary>
    public static Timer GetTimer(string id) {
        return new Timer();
    }

    public static Timer StartTiming(string id) {
        return new Timer();
    }
    public static Timer StopTiming(string id) {
        return new Timer();
    }
    public static void AddTiming(string id, string label) {

    }

    public static TimeSpan GetLastDuration(string id) {
        return new TimeSpan();
    }

    public static TimeSpan GetTotalLastDuration(string id) {
        return new TimeSpan();
    }

    public static void PrintLast(string id, string append = null) {

    }

    public static void PrintTotal(string id, string append = null) {

    }

    public static void PrintSummary(string id) {

    }
}
