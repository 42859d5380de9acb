using System;
using System.IO;
using System.Windows.Forms;
using Logging;
using Rem.DiagReportPage;

namespace Rem.BusinessLogic
{
    /// <summary>
    /// Joins the tool's window to the collection model: starts and stops the trace, collects and packages the logs,
    /// and saves the package where the user chooses.
    /// </summary>
    public class Tracing
    {
        private static readonly Tracing mInstance = new Tracing();

        public static Tracing Instance
        {
            get { return mInstance; }
        }

        public EnumClass.TraceStatusEnum TraceStatus { get; set; }

        public bool IsPackageReady { get; set; }

        /// <summary>
        /// The zip of the last collection.
        /// </summary>
        public string PackagePath { get; private set; }

        public void SettingsChanged(string verbosityLevel)
        {
            DiagReportModel.Instance.SettingsChanged(verbosityLevel);
        }

        /// <summary>
        /// Starts the trace when none runs, else stops it; false when that fails.
        /// </summary>
        public bool StartStopLogging(object traceLevel)
        {
            PersistentCDFTracing trace = DiagReportModel.Instance.CDFTracing;
            if (trace != null && trace.IsRunning)
            {
                IncidentLog.AddInfo(this, "Stopping the trace");
                return DiagReportModel.Instance.StopLogging();
            }
            IncidentLog.AddInfo(this, "Starting the trace at level {0}", traceLevel);
            if (!DiagReportModel.Instance.StartLogging())
            {
                return false;
            }
            TraceStatus = EnumClass.TraceStatusEnum.IN_PROGRESS;
            IsPackageReady = false;
            return true;
        }

        /// <summary>
        /// Collects the diagnostics and packages them; the package is ready when packaging completed.
        /// </summary>
        public void CollectUpload()
        {
            try
            {
                PackagePath = DiagReportModel.Instance.Collect();
                IsPackageReady = DiagReportModel.Instance.GetPackageTask().Status == DataCollectionStatus.COMPLETED;
            }
            catch (Exception ex)
            {
                IncidentLog.AddException(this, ex);
                IsPackageReady = false;
            }
        }

        /// <summary>
        /// Asks where to save the package and copies it there; false when there is none or the user cancels.
        /// </summary>
        public bool SaveFile()
        {
            if (!IsPackageReady || !File.Exists(PackagePath))
            {
                return false;
            }
            using (SaveFileDialog dialog = new SaveFileDialog { FileName = Path.GetFileName(PackagePath), Filter = DiagnosticTool.Properties.Resources.SaveFileFilterString, DefaultExt = "zip" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                File.Copy(PackagePath, dialog.FileName, true);
                IncidentLog.AddInfo(this, "Package saved to {0}", dialog.FileName);
                return true;
            }
        }
    }
}
