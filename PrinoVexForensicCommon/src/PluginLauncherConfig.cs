/*
 * Carries the identifiers, task list, token and operation type for a plugin run. It raises
 * PropertyChanged only for IsCancellationRequested, so listeners can react when cancellation is
 * flagged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrinoVex.Forensic.Common
{
    public class PluginLauncherConfig : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public long ProjectID { get; set; }

        public long CaseID { get; set; }

        public long JobID { get; set; }

        public List<long> TasksToRun { get; set; }

        public string AuthToken { get; set; }

        public DataOperationType OperationType { get; set; }

        private bool _isCancellationRequested;
        public bool IsCancellationRequested 
        {
            get
            {
                return _isCancellationRequested;
            }
            set
            {
                // Raises the event only on an actual change, so setting the same value twice
                // notifies once.
                if (value != _isCancellationRequested)
                {
                    _isCancellationRequested = value;
                    NotifyPropertyChanged("IsCancellationRequested");
                }
            }
        }
        private void NotifyPropertyChanged([CallerMemberName] string PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyName));
        }
    }
}
