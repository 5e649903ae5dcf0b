/*
 * Base of the view models: it supplies PropertyChanged raising, a settable ViewModelName used for
 * name-based screen checks, and a Dispose that does nothing unless a subclass overrides it.
 */
using System;
using System.ComponentModel;

namespace GALVOTIX.Authenticator.ViewModels {
    public class ViewModelBase : INotifyPropertyChanged, IDisposable {

		private string _viewModelName = "ViewModelBase";
		public string ViewModelName {
			get { return _viewModelName;  }
			set {
				_viewModelName = value;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// With no CallerMemberName attribute, a call without an argument sends a null name.
		/// </summary>
		protected void OnPropertyChanged(string propertyName = null) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public virtual void Dispose() { }
    }
}
