/*
 * Holds the visibility and text of a wait indicator for data binding. Each setter stores the value
 * and raises PropertyChanged with the property's name, even when the value has not changed.
 */
using System.ComponentModel;

namespace Nordetra.ViewModels
{
    /// <summary>Whether a wait indicator shows, and its text.</summary>
    public class WaitIndicatorVm : INotifyPropertyChanged
    {
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;

        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set { _isWaitIndicatorVisible = value; RaisePropertyChanged("IsWaitIndicatorVisible"); }
        }

        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set { _waitIndicatorText = value; RaisePropertyChanged("WaitIndicatorText"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
