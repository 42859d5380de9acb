/*
 * Records the timing and outcome of one collection step. Start clears the previous run and stamps
 * the start time. Finish stamps the end time, and SetError records the error and stamps the end
 * time too. Name and IsOptional are fixed at construction, and Reset clears everything else.
 */
using System;

namespace Rem.InsightService
{
    /// <summary>
    /// Timing and error of one collection step, listed in the package's packing list.
    /// </summary>
    public class DataPointCollection
    {
        public DataPointCollection(string name, bool isOptional)
        {
            Name = name;
            IsOptional = isOptional;
        }

        public string Name { get; private set; }
        public bool IsOptional { get; private set; }
        public string Details { get; private set; }
        public DateTime? StartTime { get; private set; }
        public DateTime? EndTime { get; private set; }
        public string Error { get; private set; }

        public void Start(string details)
        {
            // Clearing first ensures a rerun keeps no end time or error from the previous run.
            Reset();
            Details = details;
            StartTime = DateTime.Now;
        }

        public void Finish()
        {
            // Only sets EndTime. If Start was never called, StartTime stays null.
            UpdateTime();
        }

        public void SetError(string error)
        {
            Error = error;
            // A failed step therefore has an end time, and calling this after Finish replaces the
            // earlier end time.
            UpdateTime();
        }

        public void Reset()
        {
            Details = null;
            StartTime = null;
            EndTime = null;
            Error = null;
        }

        public void UpdateTime()
        {
            EndTime = DateTime.Now;
        }
    }
}
