/*
 * Holds the dialog's bindable state. It keeps the selected ErrorReportingState, which raises
 * PropertyChanged when it changes, and SingleButtonMode, which is fixed at construction from
 * requireUserResponse. CloseButtonEnabled is the inverse of SingleButtonMode, so a dialog that
 * requires an answer cannot be closed through the close command. NavigateTo opens a link by
 * starting it as a process through the injected process strategy, with shell execute turned on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public class SettingsDialogViewModel : INotifyPropertyChanged
    {
        private ErrorReportingState _errorReportingState;
        public ErrorReportingState ErrorReportingState
        {
            get => _errorReportingState;
            set => TrySet(ref _errorReportingState, value);
        }

        private readonly IProcessStrategy _processStrategy;

        public bool SingleButtonMode { get; }

        public bool CloseButtonEnabled
        {
            get { return !SingleButtonMode; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsDialogViewModel(ErrorReportingState errorReportingState, bool requireUserResponse)
            : this(errorReportingState, requireUserResponse, new ProcessStrategy())
        {
        }

        public SettingsDialogViewModel(ErrorReportingState initialErrorReportingState, bool requireUserResponse, IProcessStrategy processStrategy)
        {
            _processStrategy = processStrategy;
            // Assigning through the property goes through TrySet, but no handler can be attached
            // yet while the constructor runs.
            ErrorReportingState = initialErrorReportingState;
            SingleButtonMode = requireUserResponse;
        }
        public void NavigateTo(string absoluteUri)
        {
            _processStrategy.UseShellExecute = true;
            _processStrategy.StartProcess(absoluteUri);
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the current one under the
        /// type's default comparer. Otherwise it stores the value and raises PropertyChanged under
        /// the calling property's name.
        /// </summary>
        private bool TrySet<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            if (propertyName != null)
            {
                NotifyPropertyChanged(propertyName);
            }
            return true;
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
