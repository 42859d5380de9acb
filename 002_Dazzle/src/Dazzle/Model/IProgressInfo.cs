using System.ComponentModel;

namespace Dazzle.Model
{
    public enum JobType
    {
        None
    }

    /// <summary>
    /// Progress of a job on a resource (or of all jobs).
    /// </summary>
    public interface IProgressInfo : INotifyPropertyChanged
    {
        bool InProgress { get; }
        JobType Job { get; }
        double Percentage { get; }
        ProgressErrorType ErrorType { get; }
        void Cancel();
    }

    /// <summary>
    /// No job: the progress of a resource that nothing is working on.
    /// </summary>
    public class NullProgressInfo : IProgressInfo
    {
        public static readonly NullProgressInfo Singleton = new NullProgressInfo();

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
        public bool InProgress { get { return false; } }
        public JobType Job { get { return JobType.None; } }
        public double Percentage { get { return 0; } }
        public ProgressErrorType ErrorType { get { return ProgressErrorType.UNKNOWN_ERROR; } }
        public void Cancel() { }
    }

    /// <summary>
    /// A shared placeholder progress, set on resources while a job for them is being prepared.
    /// </summary>
    public class DummyProgressInfo : ObservableBase, IProgressInfo
    {
        public static readonly DummyProgressInfo Singleton = new DummyProgressInfo();

        bool _inProgress;

        public bool InProgress
        {
            get { return _inProgress; }
            set { SetProperty(ref _inProgress, value, "InProgress"); }
        }

        public JobType Job { get { return JobType.None; } }
        public double Percentage { get { return 0; } }
        public ProgressErrorType ErrorType { get { return ProgressErrorType.UNKNOWN_ERROR; } }
        public void Cancel() { InProgress = false; }
    }
}
